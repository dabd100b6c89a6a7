/*
 * Once per second, counts the live players within the sphere and colors it to match: neutral when
 * empty, king when one player is inside, and conflict when several are. It updates the material
 * and a UI helper image, and while a single player holds the sphere it awards that player a point
 * about every three seconds on the client that owns them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WhatTheBox
{
    public class KingOfTheBoxSphere : MonoBehaviour
    {
        Renderer mRenderer;

        public Color sphereColor_Neutral;
        public Color edgesColor_Neutral;


        public Color sphereColor_King;
        public Color edgesColor_King;


        public Color sphereColor_Conflict;
        public Color edgesColor_Conflict;

        public Image visualHelper;

        float lastTimeUpdatedColor;
        float lastTimeGavePoints;

        void Awake()
        {
            mRenderer = GetComponent<Renderer>();
            lastTimeUpdatedColor = Time.time;
            lastTimeGavePoints = Time.time;
        }

        void Update()
        {
            if (Get.IntervalElapsedSince(lastTimeUpdatedColor, 1))
            {
                lastTimeUpdatedColor = Time.time;

                int playersInRange = 0;
                CPlayerManager inRangePlayer = null;

                // The radius is half the x scale; for example, a scale of 10 means a player counts
                // when within 5 units.
                for (int i = 0; i < CPlayerManager.playersList.Count; i++)
                    if (Get.DistanceTo(CPlayerManager.playersList[i].transform, transform) < transform.localScale.x * 0.5f && CPlayerManager.playersList[i].state == PlayerState.Live)
                    {
                        // Only the last live player found is kept, which is enough because points
                        // are given only when exactly one is present.
                        inRangePlayer = CPlayerManager.playersList[i];
                        playersInRange++;
                    }

                if (playersInRange > 0)
                {
                    if (playersInRange == 1)
                    {
                        // Writing to sharedMaterial changes every renderer that uses this
                        // material, not just this sphere.
                        mRenderer.sharedMaterial.SetColor("_Color", sphereColor_King);
                        mRenderer.sharedMaterial.SetColor("_Color2", edgesColor_King);
                        visualHelper.color = edgesColor_King;

                        // Because this check runs inside the one-second gate, points arrive on the
                        // first pass at least 3 s after the last award. The timer is not reset
                        // when the lone player changes, so a new king may score almost at once.
                        if (Get.IntervalElapsedSince(lastTimeGavePoints, 3) && inRangePlayer != null)
                        {
                            //if we are the scorer
                            if (inRangePlayer.photonView.isMine)
                                inRangePlayer.Score += 1;

                            lastTimeGavePoints = Time.time;
                        }

                    }
                    else
                    {
                        mRenderer.sharedMaterial.SetColor("_Color", sphereColor_Conflict);
                        mRenderer.sharedMaterial.SetColor("_Color2", edgesColor_Conflict);
                        visualHelper.color = edgesColor_Conflict;

                    }
                }
                else
                {
                    mRenderer.sharedMaterial.SetColor("_Color", sphereColor_Neutral);
                    mRenderer.sharedMaterial.SetColor("_Color2", edgesColor_Neutral);
                    visualHelper.color = edgesColor_Neutral;

                }
            }
        }
    }
}
