/*
 * Moves the scene's spawn point objects to positions sampled from SpawnArea volumes and picks
 * spawns far from living players. GetRealRandomIsolatedFloorPos draws candidates, keeps those that
 * have ground beneath, fit HighestPoint's height band and do not overlap ground, copies them onto
 * the registered points, ranks them by total distance to non-dead players, and returns a grounded
 * position near one of the best five. GetIsolatedSpawnPoint and GetRandomSpawnPoint call it once
 * per point, then pick a point by score or at random. RepickRandomPoints runs a shorter 50-try
 * pass and then refills CGameManager's ValidGroundPositions.
 */
using System;
using System.Collections.Generic;
using SRF;
using UnityEngine;

namespace WhatTheBox
{


    public class SpawnPoint : MonoBehaviour
    {
        /// <summary>
        /// Pairs a candidate position with its score; the score starts at zero.
        /// </summary>
        public class Point
        {
            public float score;
            public Vector3 pos;
            public Point(Vector3 pos, float score = 0f)
            {
                this.score = score;
                this.pos = pos;
            }
        }
        
        public static List<SpawnPoint> points = new List<SpawnPoint>();
        public LayerMask EnvironmentLayer = new LayerMask();
        public float score;
        
        void OnDrawGizmosSelected()
        {
            // Draws nothing until an environment layer is set.
            if (EnvironmentLayer.value == 0) return;
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(GetGroundPosition(2.5f), 0.5f);
        }

        public Vector3 GetGroundPosition(float yOffset = 2.5f)
        {
            return Get.FindGroundPosition(transform.position, EnvironmentLayer, yOffset);
        }

        public static SpawnPoint GetIsolatedSpawnPoint(int Team = 0)
        {

            // Null entries are purged before the list is indexed.
            Get.RemoveNullEntries(points);

            for (int i = 0; i < points.Count; i++)
            {
                // Each call samples up to 100 candidates and also moves every registered point, so
                // a later iteration overwrites positions set in earlier ones. With n points that
                // means n full sampling passes.
                points[i].transform.position = GetRealRandomIsolatedFloorPos(Team).Above(1f);
            }

            // A point's score is its summed distance to non-dead players. Sorting puts the largest
            // first, and the pick is taken from the top three: with scores 40, 25, 10 and 5, the
            // result is the 40, 25 or 10 point, since the integer upper bound is exclusive.
            if (CGameManager.LivePlayers >= 1)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    points[i].score = 0f;
                    for (int j = 0; j < CPlayerManager.playersList.Count; j++)
                    {
                        if (CPlayerManager.playersList[j].state != PlayerState.Dead)
                            points[i].score += Get.DistanceTo(points[i].transform.position, CPlayerManager.playersList[j].transform.position);
                    }
                }

                points.Sort((s1, s2) => -1 * s1.score.CompareTo(s2.score));

                return points[UnityEngine.Random.Range(0, Mathf.Min(points.Count, 3))];
            }
            else
                return points[UnityEngine.Random.Range(0, points.Count)];
        }
        
        /// <summary>
        /// Works like GetIsolatedSpawnPoint but keeps the points where they are and picks from the
        /// top five.
        /// </summary>
        public static SpawnPoint GetIsolatedSpawnPointObsolete()
        {
            Get.RemoveNullEntries(points);
            if (CGameManager.LivePlayers >= 1)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    points[i].score = 0f;
                    for (int j = 0; j < CPlayerManager.playersList.Count; j++)
                    {
                        if (CPlayerManager.playersList[j].state != PlayerState.Dead)
                            points[i].score += Get.DistanceTo(points[i].transform.position, CPlayerManager.playersList[j].transform.position);
                    }
                }
                points.Sort((s1, s2) => -1 * s1.score.CompareTo(s2.score));
                return points[UnityEngine.Random.Range(0, Mathf.Min(points.Count, 5))];
            }
            else
                return points[UnityEngine.Random.Range(0, points.Count)];
        }

        public static SpawnPoint GetRandomSpawnPoint(int Team = 0)
        {
            Get.RemoveNullEntries(points);
            for (int i = 0; i < points.Count; i++)
            {
                points[i].transform.position = GetRealRandomIsolatedFloorPos(Team).Above(1f);
            }
            // Any registered point is equally likely; the upper bound is exclusive.
            int rand = UnityEngine.Random.Range(0, points.Count);
            return points[rand];
        }
        
        static void SpawnDebugSpheres(Vector3 testPos)
        {
            // Markers appear only in the editor and only while debugStuff is on.
            if (Application.isEditor && CPlayerManager.debugStuff)
            {
                GameObject debugSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                debugSphere.transform.position = new Vector3(testPos.x, testPos.y, testPos.z);
                Destroy(debugSphere.GetComponent<SphereCollider>()); // Remove the collider to not fuck up my spawn logic
            }
        }

        public static void RepickRandomPoints(int Team = 0)
        {
            List<Point> pointList = new List<Point>();
            int maxTry = 0;
            // Sampling stops once there is one candidate per registered point, or after 50 tries.
            while (pointList.Count < points.Count && maxTry < 50)
            {
                maxTry++;
                Vector3 testPos = SpawnArea.GetRandomPointInAreas(Team);
                // The height band uses strict bounds. CheckSphere rejects candidates within 1 unit
                // of ground geometry.
                if (testPos.y < HighestPoint.highest && testPos.y > HighestPoint.lowest)
                {
                    if (!Physics.CheckSphere(testPos, 1f, CGameManager.GroundMask))
                    {
                        pointList.Add(new Point(new Vector3(testPos.x, testPos.y, testPos.z)));
                        
                        SpawnDebugSpheres(testPos);
                    }
                }
            }

            for (int i = 0; i < points.Count; i++)
            {
                // Points beyond the number of candidates found keep their current position.
                if (i < pointList.Count)
                {
                    points[i].transform.position = pointList[i].pos;
                }
            }

            if(CGameManager.Instance != null) {
                for (int i = 0; i < CGameManager.Instance.ValidGroundPositions.Length; i++) {
                    // Each slot gets a fresh team-0 isolated pick projected to the ground with no
                    // offset. Every call also moves the spawn points again.
                    CGameManager.Instance.ValidGroundPositions[i] = Get.FindGroundPosition(GetRealRandomIsolatedFloorPos(), CGameManager.GroundMask, 0f);
                }
            }
        }

        public static Vector3 GetRealRandomIsolatedFloorPos(int Team = 0)
        {
            List<Point> pointList = new List<Point>();
            int maxTry = 0;
            while (pointList.Count < points.Count && maxTry < 100)
            {
                maxTry++;
                Vector3 testPos = SpawnArea.GetRandomPointInAreas(Team);
                // A candidate must have ground below it, lie strictly inside the height band, and
                // have no ground geometry within 0.5 units.
                if (Get.TestHasGround(testPos, CGameManager.GroundMask) && testPos.y < HighestPoint.highest && testPos.y > HighestPoint.lowest && !Physics.CheckSphere(testPos, 0.5f, CGameManager.GroundMask))
                {
                        pointList.Add(new Point(new Vector3(testPos.x, testPos.y, testPos.z)));
                        SpawnDebugSpheres(testPos);
                }
            }
            
            for (int i = 0; i < points.Count; i++)
            {
                if (i < pointList.Count)
                {
                    points[i].transform.position = pointList[i].pos;
                } else if(pointList.Count > 0)
                {
                    points[i].transform.position = pointList[0].pos;
                }
            }

            // Distances are measured from the candidate's ground position, with offset 0.5, to
            // each non-dead player. With no such players every score is zero, and the order after
            // sorting carries no meaning.
            for (int i = 0; i < pointList.Count; i++)
            {
                pointList[i].score = 0f;
                for (int k = 0; k < CPlayerManager.playersList.Count; k++)
                {
                    if (CPlayerManager.playersList[k].state != PlayerState.Dead)
                        pointList[i].score += Get.DistanceTo(Get.FindGroundPosition(pointList[i].pos, CGameManager.GroundMask, 0.5f), CPlayerManager.playersList[k].transform.position);
                }
            }
            // Sorts in descending order, so the most isolated candidates come first.
            pointList.Sort((s1, s2) => -1 * s1.score.CompareTo(s2.score));

            // The pick is among the first min(count, 5) candidates; with 12 candidates, one of the
            // best five is grounded with offset 2.5. When no candidate passed the checks, the
            // result is Vector3.zero.
            return pointList.Count > 0 ?
            Get.FindGroundPosition(pointList[UnityEngine.Random.Range(0, Mathf.Min(pointList.Count, 5))].pos, CGameManager.GroundMask, 2.5f) :
                Vector3.zero;
        }

        /// <summary>
        /// Registers without duplicates, so the static list holds only enabled spawn points.
        /// </summary>
        void OnEnable()
        {
            if (!points.Contains(this))
            {
                points.Add(this);
            }
        }

        void OnDisable()
        {
            if (points.Contains(this))
            {
                points.Remove(this);
            }
        }
    }
}
