// The "LevelEditor" scene, and the level editor's object catalogue on the "LevelSerializer" prefab.
using System;
using System.Collections.Generic;
using RTEditor;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WhatTheBox;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The layer the editor shows and selects spawn areas on (LevelEditor.ToggleSpawnArea, HierarchyButton).</summary>
        public const int EditorSpawnAreaLayer = 14;

        /// <summary>A placeable object's template: a primitive with an EditableObject.</summary>
        static EditableObject Editable(string name, ushort id, PrimitiveType shape, Vector3 scale, Action<GameObject> setup = null)
        {
            // The primitive is built inside the template callback, and the EditableObject is read
            // back from the template that BuildTemplate returns.
            GameObject template = Engine.BuildTemplate(() =>
            {
                GameObject go = GameObject.CreatePrimitive(shape);
                go.name = name;
                go.transform.localScale = scale;
                EditableObject editable = go.AddComponent<EditableObject>();
                editable.uniqueID = id;
                // CreatePrimitive gives the object its own collider (a box for a cube, a sphere
                // for a sphere), so col always refers to that collider.
                editable.col = go.GetComponent<Collider>();
                // Setup runs after uniqueID and col are set, so a setup can already find the
                // EditableObject on the object.
                if (setup != null) setup(go);
                return go;
            });
            return template.GetComponent<EditableObject>();
        }

        static LevelEditorObject Entry(LevelEditorObject.ObjType type, EditableObject prefab)
        {
            // The entry's id and name come from the prefab, so the catalogue id always equals the
            // prefab's uniqueID.
            return new LevelEditorObject { id = prefab.uniqueID, prefabName = prefab.name, Type = type, Prefab = prefab };
        }

        static EditableObject Light(string name, ushort id, EditableSpecialSerialization serialization)
        {
            return Editable(name, id, PrimitiveType.Sphere, Vector3.one * 0.5f, go =>
            {
                go.AddComponent<Light>().shadows = LightShadows.Soft;
                EditableObject e = go.GetComponent<EditableObject>();
                // The serialization kind and the colour flag are set before
                // GetDefaultsSpecialSerialization is called, so that call already sees both.
                e.specialSerialization = serialization;
                e.serializeColor = true;
                e.GetDefaultsSpecialSerialization();
                e.floatOneLabelText = "Intensity";
                // Only a point light labels its second float as Range; any other serialization
                // labels it Shadow strength.
                e.floatTwoLabelText = serialization == EditableSpecialSerialization.PointLight ? "Range" : "Shadow strength";
                e.floatThreeLabelText = "Shadow strength";
                e.booleanLabelText = "Soft shadows";
            });
        }

        /// <summary>The level serializer, kept across scenes, with the editor's catalogue and the skyboxes.</summary>
        static GameObject LevelSerializerPrefab()
        {
            LevelSerializer serializer = Add<LevelSerializer>("LevelSerializer");
            // Each id here is the uniqueID passed to Editable, and the ids in this list are all
            // distinct (23 and 1 to 5).
            serializer.levelEditorObjects = new List<LevelEditorObject>
            {
                Entry(LevelEditorObject.ObjType.Ground, Editable("Ground", 23, PrimitiveType.Cube, new Vector3(40f, 1f, 40f), go => go.tag = "Ground")),
                Entry(LevelEditorObject.ObjType.Wall, Editable("Wall", 1, PrimitiveType.Cube, new Vector3(4f, 3f, 0.5f), go => go.tag = "EnvBox")),
                Entry(LevelEditorObject.ObjType.Decor, Editable("Crate", 2, PrimitiveType.Cube, Vector3.one)),
                Entry(LevelEditorObject.ObjType.Util, Light("Directional light", 3, EditableSpecialSerialization.DirectionalLight)),
                Entry(LevelEditorObject.ObjType.Util, Light("Point light", 4, EditableSpecialSerialization.PointLight)),
                Entry(LevelEditorObject.ObjType.Util, Editable("Spawn area", 5, PrimitiveType.Cube, new Vector3(4f, 0.2f, 4f), go =>
                {
                    // This layer is part of the editor's selectableLayerMask, so spawn areas can
                    // be picked even though they are not on the default layer.
                    go.layer = EditorSpawnAreaLayer;
                    go.AddComponent<SpawnArea>();
                    go.GetComponent<EditableObject>().spawnArea = true;
                })),
            };
            // The index in this array is the skybox's number: 0 is Day and 1 is Night.
            serializer.SkyboxMaterial = new[] { new Material(Shader.Find("Skybox/Day")) { name = "Day" }, new Material(Shader.Find("Skybox/Night")) { name = "Night" } };
            return serializer.gameObject;
        }
    

        static void RegisterEditor()
        {
            Engine.RegisterScene("LevelEditor", LevelEditorScene);
        }

        /// <summary>The "LevelEditor" scene: the editor, its UI wired as the scene's inspector wires it, RTEditor's
        /// systems and the editor camera.</summary>
        static void LevelEditorScene()
        {
            // The MainCamera tag is what Unity's Camera.main looks up.
            GameObject cam = Go("Main Camera", null, typeof(Camera), typeof(EditorCamera));
            cam.tag = "MainCamera";
            Add<EventSystem>("EventSystem");
            Add<DialogManager>("Dialog");
            RuntimeEditorApplication rtEditor = Add<RuntimeEditorApplication>("RTEditor");
            Go("Selection", rtEditor.transform, typeof(EditorObjectSelection));
            Go("Gizmos", rtEditor.transform, typeof(EditorGizmoSystem));
            Go("Undo", rtEditor.transform, typeof(EditorUndoRedoSystem));
            // Only the first marker sets isMin; the second keeps the component's default value.
            Go("Map min", null, typeof(MapMinMax)).GetComponent<MapMinMax>().isMin = true;
            Go("Map max", null, typeof(MapMinMax));
            for (int i = 0; i < 4; i++) Add<SpawnPoint>("Spawn point " + i).EnvironmentLayer = 1;

            LevelEditor editor = Add<LevelEditor>("LevelEditor");
            editor.rtEditorApplication = rtEditor;
            editor.playerPrefab = Resources.Load<CPlayerManager>(PlayerPrefabName);
            // Mask 1 covers layer 0 only. The ground primitive keeps layer 0 because its setup
            // only sets a tag.
            editor.groundEnvLayerMask = 1;
            // << binds tighter than |, so this is 1 | 16384 = 16385: layer 0 plus layer 14.
            editor.selectableLayerMask = 1 | 1 << EditorSpawnAreaLayer;
            editor.PaletteButtonPrefab = Engine.BuildTemplate(() => Go("Palette slot", null, typeof(Button), typeof(ObjPaletteButton))).GetComponent<ObjPaletteButton>();

            Transform menu = Go("Menu", editor.transform).transform;
            editor.levelEditorMenu = menu.gameObject;
            editor.bottomPaletteGrid = Go("Palette", menu).transform;
            editor.wallToggle = BrushToggle("Walls", menu, editor);
            editor.stairsToggle = BrushToggle("Stairs", menu, editor);
            editor.groundToggle = BrushToggle("Ground", menu, editor);
            editor.utilToggle = BrushToggle("Util", menu, editor);
            editor.decorToggle = BrushToggle("Decor", menu, editor);
            editor.DialogPanel = HiddenPanel("All objects", menu);
            editor.allSelectGrid = Go("Grid", editor.DialogPanel.transform).transform;
            editor.LoadSceneDialogPanel = HiddenPanel("Load level", menu);
            editor.LoadSceneGrid = Go("Grid", editor.LoadSceneDialogPanel.transform).transform;
            editor.SaveSceneDialogPanel = HiddenPanel("Save level", menu);
            editor.SaveSceneGrid = Go("Grid", editor.SaveSceneDialogPanel.transform).transform;
            editor.saveMapNameInput = Add<InputField>("Map name", editor.SaveSceneDialogPanel.transform);
            editor.SteamWorkshopChoicePanel = HiddenPanel("Workshop choice", menu);
            editor.WorkshopUploaderCanvas = HiddenPanel("Workshop uploader", menu).AddComponent<SteamWorkshopUploader>();
            editor.WorkshopUploaderCanvas.visibilityDropdown = Dropdown("Visibility", editor.WorkshopUploaderCanvas.transform, new[] { "Public", "Friends only", "Private" });

            TMP_InputField[] boxes = new TMP_InputField[9];
            editor.TransformPanel = Go("Transform", menu).transform;
            for (int i = 0; i < boxes.Length; i++)
            {
                // A for loop shares i across all iterations, so each listener needs its own copy.
                // Without it, every box would pass 9.
                int box = i;
                boxes[i] = Add<TMP_InputField>(((LevelEditor.transformBoxType)i).ToString(), editor.TransformPanel);
                boxes[i].onEndEdit.AddListener(text => editor.ChangeTransformValues(box));
            }
            // This assumes indices 0-2 are position, 3-5 rotation and 6-8 scale. Each box's
            // listener passes the same index to ChangeTransformValues.
            editor.tmPosXInput = boxes[0]; editor.tmPosYInput = boxes[1]; editor.tmPosZInput = boxes[2];
            editor.tmRotXInput = boxes[3]; editor.tmRotYInput = boxes[4]; editor.tmRotZInput = boxes[5];
            editor.tmScaleXInput = boxes[6]; editor.tmScaleYInput = boxes[7]; editor.tmScaleZInput = boxes[8];

            GameObject inspector = HiddenPanel("Inspector", menu);
            editor.ExtendedInspector = inspector;
            editor.floatOneLabel = Add<TextMeshProUGUI>("Label", Go("Float one", inspector.transform).transform);
            editor.floatTwoLabel = Add<TextMeshProUGUI>("Label", Go("Float two", inspector.transform).transform);
            editor.floatThreeLabel = Add<TextMeshProUGUI>("Label", Go("Float three", inspector.transform).transform);
            editor.colorLabel = Add<TextMeshProUGUI>("Label", Go("Colour", inspector.transform).transform);
            editor.booleanLabel = Add<TextMeshProUGUI>("Label", Go("Boolean", inspector.transform).transform);
            // The labels are made first because each input is placed under its label's row object,
            // next to the label.
            editor.FloatOneInput = Add<TMP_InputField>("Input", editor.floatOneLabel.transform.parent);
            editor.FloatTwoInput = Add<TMP_InputField>("Input", editor.floatTwoLabel.transform.parent);
            editor.FloatThreeInput = Add<TMP_InputField>("Input", editor.floatThreeLabel.transform.parent);
            // All three float inputs and the toggle report through the one handler,
            // ChangedSerializedBooleanToggle.
            foreach (TMP_InputField input in new[] { editor.FloatOneInput, editor.FloatTwoInput, editor.FloatThreeInput })
                input.onEndEdit.AddListener(text => editor.ChangedSerializedBooleanToggle());
            editor.SerializedBooleanToggle = Toggle("Toggle", editor.booleanLabel.transform.parent, false, on => editor.ChangedSerializedBooleanToggle());
            editor.SerializedColorButton = Add<Button>("Button", editor.colorLabel.transform.parent);
            // A Button needs a targetGraphic to show its states, so an Image is added for it.
            editor.SerializedColorButton.targetGraphic = editor.SerializedColorButton.gameObject.AddComponent<Image>();
            editor.SerializedColorButton.onClick.AddListener(editor.DoOpenColorPicker);
            editor.colorPickerCanvas = HiddenPanel("Colour picker", menu).AddComponent<Canvas>();
            editor.hsvPicker = editor.colorPickerCanvas.gameObject.AddComponent<HSVPicker>();
        }

        /// <summary>A palette filter: on at the start, it filters the palette when changed.</summary>
        static Toggle BrushToggle(string name, Transform parent, LevelEditor editor)
        {
            // Every filter starts on, so every category is shown in the palette at first.
            Toggle toggle = Toggle(name, parent, true, on => editor.ChangeToggleShowBrushes());
            toggle.gameObject.AddComponent<Image>();
            return toggle;
        }

        /// <summary>A dialog panel, hidden until opened.</summary>
        static GameObject HiddenPanel(string name, Transform parent)
        {
            GameObject panel = Go(name, parent);
            // Everything built under the panel stays inactive until the panel is shown, and
            // Object.FindObjectsOfType does not return inactive objects.
            panel.SetActive(false);
            return panel;
        }
    }
}
