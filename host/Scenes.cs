// The scene builders and prefab templates: what each scene holds, and no more. The engine stand-in fills
// every serialized reference left null with what a scene would have put there, so a builder sets only the
// objects, inspector values and wiring that the game's jobs need.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// GroundMask and PlayerMask in MatchScenes are built from these numbers.
        /// </summary>
        public const int PlayerLayer = 8;
        public const int SpawnAreaLayer = 9;

        public static void Register()
        {
            // Layers are named before any scene is built, so name-based layer lookups find them.
            LayerMask.layerNames[PlayerLayer] = "Player";
            LayerMask.layerNames[SpawnAreaLayer] = "SpawnArea";
            // Prefabs are registered after the scenes but before any scene runs, which is when
            // their keys are first loaded.
            Engine.RegisterScene("Loader", Loader);
            RegisterEditor();
            Engine.RegisterScene("Factory", Factory);
            Engine.RegisterScene("Cemetery", Cemetery);
            Engine.RegisterScene("CustomLevel", CustomLevel);
            Engine.RegisterScene("Reload", Reload);
            Engine.RegisterScene("Tests", Tests);
            RegisterPrefabs();
            RegisterMatchPrefabs();
        }

        // ---- building helpers ----

        internal static GameObject Go(string name, Transform parent = null, params Type[] components)
        {
            GameObject go = new GameObject(name, components);
            // False keeps the object's local values; a new object starts at the origin.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        internal static T Add<T>(string name, Transform parent = null) where T : Component
        {
            return Go(name, parent).AddComponent<T>();
        }

        internal static Transform Point(string name, Transform parent, Vector3 position, Vector3 euler)
        {
            Transform t = Go(name, parent).transform;
            t.position = position;
            t.rotation = Quaternion.Euler(euler);
            return t;
        }

        internal static Toggle Toggle(string name, Transform parent, bool on, UnityAction<bool> changed = null)
        {
            Toggle toggle = Add<Toggle>(name, parent);
            toggle.isOn = on;
            // The listener is added after the start value, so setting it does not fire the
            // callback.
            if (changed != null) toggle.onValueChanged.AddListener(changed);
            return toggle;
        }

        internal static Slider Slider(string name, Transform parent, float min, float max, float value, bool whole, UnityAction<float> changed = null)
        {
            Slider slider = Add<Slider>(name, parent);
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = whole;
            // Range and whole-number mode are set before the value so it is clamped and rounded
            // against them. The listener comes last for the same reason as in Toggle.
            slider.value = value;
            if (changed != null) slider.onValueChanged.AddListener(changed);
            return slider;
        }

        internal static Dropdown Dropdown(string name, Transform parent, string[] options, UnityAction<int> changed = null)
        {
            Dropdown dropdown = Add<Dropdown>(name, parent);
            // Options are appended to any already on the dropdown.
            foreach (string option in options) dropdown.options.Add(new Dropdown.OptionData(option));
            if (changed != null) dropdown.onValueChanged.AddListener(changed);
            return dropdown;
        }
    }
}
