using UnityEngine;
using System;
using Steamworks;
using TorsaNex.Steam.Data.Internal;

namespace TorsaNex.Steam.Data
{
    /// <summary>
    /// SERIALIZABLE: Describes how the workshop result shall be sorted.
    /// </summary>
    [System.Serializable]
    public class WorkshopSortMode
    {
        /// <summary>
        /// Field names are the serialized keys; renaming them loses stored values.
        /// </summary>
        [SerializeField] public EUGCQuery MODE;
        [SerializeField] public EWorkshopSource SOURCE;

        /// <summary>
        /// Leaves MODE and SOURCE at their enum default of 0, and the serializer needs this
        /// constructor.
        /// </summary>
        public WorkshopSortMode()
        {

        }

        public WorkshopSortMode(EUGCQuery p_mode)
        {
            MODE = p_mode;
        }

        public WorkshopSortMode(EWorkshopSource p_source)
        {
            SOURCE = p_source;
        }

        public WorkshopSortMode(EUGCQuery p_mode, EWorkshopSource p_source)
        {
            MODE = p_mode;
            SOURCE = p_source;
        }

        public override bool Equals(object p_other)
        {
            // Equality rests only on the hash, so two sort modes count as equal whenever their
            // combined numbers match.
            return p_other != null && p_other is WorkshopSortMode && p_other.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            // Packs both enums into one number, e.g. MODE 3 with SOURCE 2 gives 203. Equal pairs
            // always match, but once MODE reaches 100 distinct pairs can collide.
            return ((int)MODE + 100 * (int)SOURCE).GetHashCode();
        }
    }

    /// <summary>
    /// EVENT ARGUMENTS: Contains the workshop sort mode of the event.
    /// </summary>
    public class WorkshopSortModeEventArgs : EventArgsBase
    {
        public WorkshopSortModeEventArgs()
        {

        }

        public WorkshopSortModeEventArgs(WorkshopSortMode p_sortMode)
        {
            SortMode = p_sortMode;
        }

        /// <summary>
        /// Builds an error event that carries no sort mode, so SortMode stays null.
        /// </summary>
        public WorkshopSortModeEventArgs(EventArgsBase p_errorEventArgs) : base(p_errorEventArgs)
        {

        }

        public WorkshopSortMode SortMode
        {
            get;
            set;
        }
    }
}
