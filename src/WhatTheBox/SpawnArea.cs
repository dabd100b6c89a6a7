/*
 * Defines box-shaped volumes that spawn positions are sampled from. Each enabled area registers in
 * a master list and, depending on TeamNumber, in the blue and red lists. GetRandomPointInAreas
 * picks an area from the list for the requested team and returns a uniformly random point inside
 * that area's scaled mesh bounds. Visibility switches the renderer, collider and editor
 * selectability together. Areas stay hidden unless a LevelEditor instance exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WhatTheBox
{
    public class SpawnArea : MonoBehaviour
    {
        /// <summary>
        /// Cached in Awake. SetVisible requires the renderer; the collider and EditableObject are
        /// optional.
        /// </summary>
        MeshFilter mF;
        MeshRenderer mR;
        Collider col;
        public int TeamNumber;
        EditableObject editableObj;

        public static List<SpawnArea> points = new List<SpawnArea>();
        public static List<SpawnArea> pointsBlue = new List<SpawnArea>();
        public static List<SpawnArea> pointsRed = new List<SpawnArea>();

        private void Awake()
        {
            mF = GetComponent<MeshFilter>();
            mR = GetComponent<MeshRenderer>();
            col = GetComponent<Collider>();
            editableObj = GetComponent<EditableObject>();
        }

        public static void SetAllVisible(bool status)
        {
            for (int i = 0; i < points.Count; i++)
            {
                points[i].SetVisible(status);
            }
        }

        public void SetVisible(bool status)
        {
            mR.enabled = status;
            if (col)
            {
                col.enabled = status;
            }
            if (editableObj)
            {
                editableObj.selectable = status;
            }
        }

        void OnEnable()
        {
            // Outside the level editor areas are hidden. Inside it they follow the editor's
            // showSpawnAreas setting. Nothing is toggled if there is no MeshRenderer.
            if (mR != null)
            {
                if (LevelEditor.instance == null)
                {
                    SetVisible(false);
                } else
                {
                    SetVisible(LevelEditor.instance.showSpawnAreas);
                }
                    
            }
            if (!points.Contains(this))
            {
                points.Add(this);
            }

            switch (TeamNumber)
            {
                // A team-0 area joins both team lists only when a CGameManager exists and team
                // spawns are off. Otherwise it stays only in points, as do areas with team numbers
                // other than 0, 1 or 2.
                case 0:
                    if (CGameManager.Instance != null && !CGameManager.Instance.UseTeamSpawns)
                    {
                        if (!pointsBlue.Contains(this))
                        {
                            pointsBlue.Add(this);
                        }
                        if (!pointsRed.Contains(this))
                        {
                            pointsRed.Add(this);
                        }
                    }
                    break;
                case 1:
                    if (!pointsBlue.Contains(this))
                    {
                        pointsBlue.Add(this);
                    }
                    break;
                case 2:
                    if (!pointsRed.Contains(this))
                    {
                        pointsRed.Add(this);
                    }
                    break;
            }
        }

        /// <summary>
        /// Removing the area from all three lists keeps a disabled area from being picked.
        /// </summary>
        void OnDisable()
        {
            if (points.Contains(this))
            {
                points.Remove(this);
            }
            if (pointsBlue.Contains(this))
            {
                pointsBlue.Remove(this);
            }
            if (pointsRed.Contains(this))
            {
                pointsRed.Remove(this);
            }
        }

        /// <summary>
        /// Team 0 draws from all areas, 1 from the blue list and 2 from the red list. Vector3.zero
        /// comes back when the team's list is empty.
        /// </summary>
        public static Vector3 GetRandomPointInAreas(int _Team = 0)
        {
            int i = Random.Range(0, points.Count);
            
            // This checks the same list that the switch below draws from, and returns zero instead
            // of indexing an empty list.
            if ((_Team == 1 ? pointsBlue : _Team == 2 ? pointsRed : points).Count == 0)
            {
                return Vector3.zero;
            }

            SpawnArea spawnA = null;
            switch (_Team)
            {
                case 0:
                    spawnA = points[Random.Range(0, points.Count)];
                    break;
                case 1:
                    spawnA = pointsBlue[Random.Range(0, pointsBlue.Count)];
                    break;
                case 2:
                    spawnA = pointsRed[Random.Range(0, pointsRed.Count)];
                    break;
            }

            Vector3 pos = GetRandomPointInBoxCollider(spawnA.mF, _Team);
            return pos;
        }

        /// <summary>
        /// The box is built only from world position and localScale, so the point is taken from a
        /// box aligned with the world axes.
        /// </summary>
        public static Vector3 GetRandomPointInBoxCollider(MeshFilter box, int _Team = 0)
        {

            Vector3 scale = box.transform.localScale;

            Vector3 center = box.transform.position;
            // center ends up as the world-space centre of the box: the position plus the scaled
            // mesh-bounds centre.
            center += new Vector3(scale.x * box.mesh.bounds.center.x, scale.y * box.mesh.bounds.center.y, scale.z * box.mesh.bounds.center.z);
            // For example, a unit-cube mesh centred at (0, 0.5, 0) with scale (4, 2, 6) at
            // position (10, 0, 0) gives centre (10, 1, 0) and size (4, 2, 6), so x falls in 8 to
            // 12.
            Vector3 size = new Vector3(scale.x * box.mesh.bounds.size.x, scale.y * box.mesh.bounds.size.y, scale.z * box.mesh.bounds.size.z);

            // The float form of Random.Range includes both ends of each axis range.
            Vector3 point = new Vector3(Random.Range(center.x - size.x / 2f, center.x + size.x / 2f),
                                        Random.Range(center.y - size.y / 2f, center.y + size.y / 2f),
                                        Random.Range(center.z - size.z / 2f, center.z + size.z / 2f));
            return point;
        }
    }
}
