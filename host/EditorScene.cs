// The level editor's object catalogue, on the "LevelSerializer" prefab.
using System;
using System.Collections.Generic;
using UnityEngine;
using WhatTheBox;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>A placeable object's template: a primitive with an EditableObject.</summary>
        static EditableObject Editable(string name, ushort id, PrimitiveType shape, Vector3 scale, Action<GameObject> setup = null)
        {
            GameObject template = Engine.BuildTemplate(() =>
            {
                GameObject go = GameObject.CreatePrimitive(shape);
                go.name = name;
                go.transform.localScale = scale;
                go.AddComponent<EditableObject>().uniqueID = id;
                if (setup != null) setup(go);
                return go;
            });
            return template.GetComponent<EditableObject>();
        }

        static LevelEditorObject Entry(LevelEditorObject.ObjType type, EditableObject prefab)
        {
            return new LevelEditorObject { id = prefab.uniqueID, prefabName = prefab.name, Type = type, Prefab = prefab };
        }

        static EditableObject Light(string name, ushort id, EditableSpecialSerialization serialization)
        {
            return Editable(name, id, PrimitiveType.Sphere, Vector3.one * 0.5f, go =>
            {
                go.AddComponent<Light>();
                EditableObject e = go.GetComponent<EditableObject>();
                e.specialSerialization = serialization;
                e.serializeColor = true;
            });
        }

        /// <summary>The level serializer, kept across scenes, with the editor's catalogue and the skyboxes.</summary>
        static GameObject LevelSerializerPrefab()
        {
            LevelSerializer serializer = Add<LevelSerializer>("LevelSerializer");
            serializer.levelEditorObjects = new List<LevelEditorObject>
            {
                Entry(LevelEditorObject.ObjType.Ground, Editable("Ground", 23, PrimitiveType.Cube, new Vector3(40f, 1f, 40f))),
                Entry(LevelEditorObject.ObjType.Wall, Editable("Wall", 1, PrimitiveType.Cube, new Vector3(4f, 3f, 0.5f))),
                Entry(LevelEditorObject.ObjType.Decor, Editable("Crate", 2, PrimitiveType.Cube, Vector3.one)),
                Entry(LevelEditorObject.ObjType.Util, Light("Directional light", 3, EditableSpecialSerialization.DirectionalLight)),
                Entry(LevelEditorObject.ObjType.Util, Light("Point light", 4, EditableSpecialSerialization.PointLight)),
                Entry(LevelEditorObject.ObjType.Util, Editable("Spawn area", 5, PrimitiveType.Cube, new Vector3(4f, 0.2f, 4f), go =>
                {
                    go.layer = SpawnAreaLayer;
                    go.AddComponent<SpawnArea>();
                    go.GetComponent<EditableObject>().spawnArea = true;
                })),
            };
            serializer.SkyboxMaterial = new[] { new Material(Shader.Find("Skybox/Day")) { name = "Day" }, new Material(Shader.Find("Skybox/Night")) { name = "Night" } };
            return serializer.gameObject;
        }
    }
}
