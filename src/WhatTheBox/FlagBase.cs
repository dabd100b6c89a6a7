/*
 * Marks a team's flag base or delivery spot. Enabled instances register in a static list that
 * GetBase and GetDeliverySpot search by team and kind. UpdateParticles turns the emission of the
 * child particle systems on while the given flag is in its base and off otherwise.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace WhatTheBox
{
    public class FlagBase : MonoBehaviour
    {
        public int Team = 1;

        public bool deliverySpot = false;
        public TextMeshPro DeliverText;

        public UnityEngine.ParticleSystem[] particles;

        public static List<FlagBase> bases = new List<FlagBase>();

        void Awake()
        {
            // Overwrites any value set in the inspector. GetComponentsInChildren also includes
            // systems on this object itself.
            particles = GetComponentsInChildren<ParticleSystem>();

            // DeliverText must be assigned, because Awake dereferences it.
            DeliverText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the first enabled non-delivery base of the team, in registration order, or null
        /// if there is none.
        /// </summary>
        public static FlagBase GetBase(int _team)
        {
            for (int i = 0; i < bases.Count; i++)
            {
                if (bases[i].Team == _team && !bases[i].deliverySpot) return bases[i];
            }
            return null;
        }

        public static FlagBase GetDeliverySpot(int _team)
        {
            for (int i = 0; i < bases.Count; i++)
            {
                if (bases[i].Team == _team && bases[i].deliverySpot) return bases[i];
            }
            return null;
        }

        void OnEnable()
        {
            if (!bases.Contains(this))
            {
                bases.Add(this);
            }
        }

        void OnDisable()
        {
            if (bases.Contains(this))
            {
                bases.Remove(this);
            }
        }

        public void UpdateParticles(FlagScript flag)
        {
            if (flag.IsInBase)
            {
                if (particles.Length > 0)
                {
                    var em = particles[0].emission;
                    // The first system's emission state represents all of them, and the loop runs
                    // only when that state differs from the wanted one. Setting enabled on the
                    // emission module copy writes through to its system.
                    if (!em.enabled)
                    {
                        for (int i = 0; i < particles.Length; i++)
                        {
                            var newem = particles[i].emission;
                            newem.enabled = true;
                        }
                    }
                }
            } else
            {
                if (particles.Length > 0)
                {
                    var em = particles[0].emission;
                    if (em.enabled)
                    {
                        for (int i = 0; i < particles.Length; i++)
                        {
                            var newem = particles[i].emission;
                            newem.enabled = false;
                        }
                    }
                }
            }
        }
    }
}
