// Stand-in for the data classes of TorsaNex's Steam Workshop plug-in (the parts that are not in src/TorsaNex/):
// event arguments, the item list, a Workshop item and an item update (what the upload form sends).
using System;
using System.Collections.Generic;
using Steamworks;

namespace TorsaNex.Steam.Data
{
    /// <summary>Where a Workshop item list comes from: every item, or only those the user made.</summary>
    public enum EWorkshopSource { PUBLIC, OWNED }

    public class EventArgsBase : EventArgs
    {
        public EventArgsBase() { }

        /// <summary>Copies the error of another event.</summary>
        public EventArgsBase(EventArgsBase p_errorEventArgs)
        {
            IsError = p_errorEventArgs.IsError;
            ErrorMessage = p_errorEventArgs.ErrorMessage;
        }

        public bool IsError { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ErrorEventArgs : EventArgsBase
    {
        public ErrorEventArgs(string p_errorMessage)
        {
            IsError = true;
            ErrorMessage = p_errorMessage;
        }
    }

    public class WorkshopItem
    {
        public PublishedFileId_t SteamId = PublishedFileId_t.Invalid;
        public string Name = "", Description = "";
        public bool IsInstalled;
        public string InstalledLocalFolder = "";
    }

    public class WorkshopItemList
    {
        public List<WorkshopItem> Items = new List<WorkshopItem>();
    }

    public class WorkshopItemListEventArgs : EventArgsBase
    {
        public WorkshopItemListEventArgs(WorkshopItemList p_itemList) { ItemList = p_itemList; }
        public WorkshopItemListEventArgs(EventArgsBase p_errorEventArgs) : base(p_errorEventArgs) { }
        public WorkshopItemList ItemList { get; set; }
    }

    /// <summary>A new item (SteamId invalid) or a change to an existing one; ContentPath is the folder to upload.</summary>
    public class WorkshopItemUpdate
    {
        public PublishedFileId_t SteamId = PublishedFileId_t.Invalid;
        public string Name = "", Description = "", ContentPath = "";

        public WorkshopItemUpdate() { }

        /// <summary>An update of an installed item, from its installed content.</summary>
        public WorkshopItemUpdate(WorkshopItem p_item)
        {
            SteamId = p_item.SteamId;
            Name = p_item.Name;
            Description = p_item.Description;
            ContentPath = p_item.InstalledLocalFolder;
        }
    }

    public class WorkshopItemUpdateEventArgs : EventArgsBase
    {
        public WorkshopItemUpdateEventArgs(WorkshopItemUpdate p_item) { Item = p_item; }
        public WorkshopItemUpdateEventArgs(EventArgsBase p_errorEventArgs) : base(p_errorEventArgs) { }
        public WorkshopItemUpdate Item { get; set; }
    }
}
