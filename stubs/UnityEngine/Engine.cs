// Stand-in for the engine (UnityEngine): the player loop. It holds the scene's objects, sends the messages
// (Awake, OnEnable, Start, Update, ...) that are found by name at any access level, runs Invokes and
// coroutines on a simulated clock of 60 frames a second, builds scenes and prefab templates, fills the
// serialized references a scene would have set, and copies objects for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly List<string> sceneOrder = new List<string>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        static int batchDepth;
        static List<GameObject> batch = new List<GameObject>();
        static List<GameObject> templateObjects;
        static string pendingScene;
        static LoadSceneMode pendingMode;
        static float fixedAccumulator;

        /// <summary>Set by Application.Quit: the host's loop ends.</summary>
        public static bool quitRequested;
        internal static Scene activeScene;

        class InvokeCall
        {
            public MonoBehaviour target;
            public string method;
            public float time, repeat;
        }

        // ---- the host's entries ----

        /// <summary>Registers the builder of a scene; scenes take build indexes in the order registered.</summary>
        public static void RegisterScene(string name, Action builder)
        {
            if (!sceneBuilders.ContainsKey(name)) sceneOrder.Add(name);
            sceneBuilders[name] = builder;
        }

        internal static string SceneName(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < sceneOrder.Count ? sceneOrder[buildIndex] : null;
        }

        /// <summary>Destroys every object, gives the game's static fields back their first values and starts the
        /// clock, input and saved settings afresh, then runs the [RuntimeInitializeOnLoadMethod] methods: a
        /// player starting anew.</summary>
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            RestoreStatics();
            sceneObjects.Clear(); behaviours.Clear(); startQueue.Clear(); destroyQueue.Clear();
            invokes.Clear(); coroutines.Clear(); batch.Clear(); batchDepth = 0; templateObjects = null;
            pendingScene = null; fixedAccumulator = 0f; quitRequested = false;
            activeScene = default(Scene);
            // Seeding with 0 gives every run the same random sequence, unlike a Unity player,
            // which seeds differently at each start.
            Time.Reset(); Input.Reset(); SceneManager.ResetEvents(); Random.InitState(0); Resources.Reset(); PlayerPrefs.Reload();
            Application.ResetLog();
            Physics.Reset();
            foreach (Type t in typeof(Engine).Assembly.GetTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!t.ContainsGenericParameters && m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
                        m.Invoke(null, null);
        }

        static Dictionary<FieldInfo, object> initialStatics;

        /// <summary>The first time, runs every static constructor of the scripts and plug-ins and keeps a copy of
        /// their static fields; afterwards puts copies of those first values back.</summary>
        static void RestoreStatics()
        {
            bool first = initialStatics == null;
            if (first)
            {
                initialStatics = new Dictionary<FieldInfo, object>();
                foreach (Type t in typeof(Engine).Assembly.GetTypes())
                {
                    if (t.ContainsGenericParameters || (t.Namespace ?? "").StartsWith("UnityEngine") || t.Namespace == "TMPro") continue;
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly) initialStatics[f] = null;
                }
            }
            foreach (FieldInfo f in initialStatics.Keys.ToArray())
            {
                Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                if (first) initialStatics[f] = DeepCopy(f.GetValue(null), map);
                else f.SetValue(null, DeepCopy(initialStatics[f], map));
            }
        }

        /// <summary>Loads a scene now, as the player does with the first scene.</summary>
        public static void LoadScene(string name)
        {
            pendingScene = name;
            pendingMode = LoadSceneMode.Single;
            ProcessSceneLoad();
        }

        /// <summary>Runs one frame: FixedUpdate steps and physics, Update, Invokes and coroutines, LateUpdate,
        /// OnGUI, then the end of the frame (WaitForEndOfFrame, destroys, a pending scene load).</summary>
        public static void RunFrame()
        {
            Time.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixedStep();
                SendAll("FixedUpdate");
                Physics.Step();
                ResumeCoroutines(Wait.FixedUpdate);
                Time.EndFixedStep();
            }
            SendAll("Update");
            RunInvokes();
            ResumeCoroutines(Wait.Frame);
            RunStarts();
            SendAll("LateUpdate");
            // OnGUI is sent once a frame here; Unity sends it once per GUI event, so at least a
            // layout and a repaint pass each frame.
            SendAll("OnGUI");
            ResumeCoroutines(Wait.EndOfFrame);
            ProcessDestroys();
            ProcessSceneLoad();
            Input.EndFrame();
        }

        /// <summary>Sends a message to every live behaviour that has it, e.g. OnApplicationQuit.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
                if (!m.destroyed && m.isActiveAndEnabled) Send(m, message, args);
        }

        // ---- objects and their lives ----

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return sceneObjects.Where(go => !go.destroyed).ToArray();
        }

        internal static void Register(GameObject go)
        {
            if (templateObjects != null) { go.isTemplate = true; templateObjects.Add(go); return; }
            sceneObjects.Add(go);
            if (batchDepth > 0) { go.pendingWake = true; batch.Add(go); }
        }

        static bool Asleep(GameObject go) { return go.isTemplate || go.pendingWake; }

        internal static void ComponentAdded(Component c)
        {
            if (!Asleep(c.gameObject) && c.gameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            MonoBehaviour m = c as MonoBehaviour;
            if (m == null || m.destroyed || Asleep(m.gameObject)) return;
            if (!m.awoken)
            {
                m.awoken = true;
                behaviours.Add(m);
                Send(m, "Awake");
            }
            if (!m.destroyed && m.enabled && !m.enableSent && m.gameObject.activeInHierarchy)
            {
                m.enableSent = true;
                Send(m, "OnEnable");
                if (!m.started && !startQueue.Contains(m)) startQueue.Add(m);
            }
        }

        static void Deactivate(MonoBehaviour m)
        {
            if (!m.enableSent) return;
            m.enableSent = false;
            Send(m, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour m = b as MonoBehaviour;
            if (m == null || !m.awoken || !m.gameObject.activeInHierarchy) return;
            if (m.enabled) Activate(m); else Deactivate(m);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (Asleep(go) || go.activeInHierarchy == wasActive) return;
            if (wasActive) DeactivateTree(go); else ActivateTree(go);
        }

        static void ActivateTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (go.activeInHierarchy) Activate(c);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) ActivateTree(child.gameObject);
        }

        static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour m = c as MonoBehaviour;
                if (m == null) continue;
                Deactivate(m);
                StopCoroutines(m, co => true);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) DeactivateTree(child.gameObject);
        }

        internal static void QueueDestroy(Object obj, float time)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
        }

        static void ProcessDestroys()
        {
            foreach (KeyValuePair<Object, float> d in destroyQueue.ToArray())
            {
                if (d.Value > Time.time) continue;
                destroyQueue.Remove(d);
                if (d.Key) DestroyNow(d.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
            {
                if (go.activeInHierarchy && !Asleep(go)) DeactivateTree(go);
                DestroyTree(go);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            }
            else if (c is Transform)
                Debug.LogError("Destroying the Transform of '" + c.name + "' is not permitted: destroy the GameObject instead.");
            else if (c != null)
            {
                MonoBehaviour m = c as MonoBehaviour;
                if (m != null)
                {
                    Deactivate(m);
                    if (m.awoken) Send(m, "OnDestroy");
                    Forget(m);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour m = c as MonoBehaviour;
                if (m != null && m.awoken) Send(m, "OnDestroy");
                if (m != null) Forget(m);
                c.destroyed = true;
            }
            go.destroyed = true;
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            sceneObjects.Remove(go);
        }

        static void Forget(MonoBehaviour m)
        {
            behaviours.Remove(m);
            startQueue.Remove(m);
            invokes.RemoveAll(i => i.target == (object)m);
            StopCoroutines(m, co => true);
        }

        // ---- messages ----

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.FullName + ":" + name + ":" + argCount;
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                found = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == argCount && !mi.ContainsGenericParameters);
                if (found != null) break;
            }
            methodCache[key] = found;
            return found;
        }

        /// <summary>Calls the message on the behaviour if it has it; an exception is logged and the frame goes on.</summary>
        internal static object Send(MonoBehaviour m, string name, params object[] args)
        {
            MethodInfo mi = FindMethod(m.GetType(), name, args.Length);
            return mi == null ? null : Call(m, mi, args);
        }

        static object Call(object target, MethodInfo mi, object[] args)
        {
            try { return mi.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        /// <summary>Calls a method by name as Invoke and StartCoroutine(string) do; logs when there is none.</summary>
        internal static object CallByName(MonoBehaviour m, string name, object[] args)
        {
            MethodInfo mi = FindMethod(m.GetType(), name, args.Length);
            if (mi == null)
            {
                Debug.LogError("Trying to Invoke method: " + m.GetType().Name + "." + name + " couldn't be called.");
                return null;
            }
            return Call(m, mi, args);
        }

        static void SendAll(string name)
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
                if (!m.destroyed && m.started && m.enabled && m.gameObject.activeInHierarchy && FindMethod(m.GetType(), name, 0) != null)
                    Send(m, name);
        }

        /// <summary>The objects holding a method of that name on active scene objects, for callbacks that
        /// plug-ins send to every MonoBehaviour (as Photon does).</summary>
        public static void SendToAll(string name, params object[] args)
        {
            foreach (MonoBehaviour m in behaviours.ToArray())
                if (!m.destroyed && m.enabled && m.gameObject.activeInHierarchy) Send(m, name, args);
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                MonoBehaviour[] due = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour m in due)
                {
                    if (m.destroyed || m.started || !m.isActiveAndEnabled) continue;
                    m.started = true;
                    IEnumerator routine = Send(m, "Start") as IEnumerator;
                    if (routine != null) StartCoroutine(m, routine, null);
                }
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour m, string method, float time, float repeat)
        {
            invokes.Add(new InvokeCall { target = m, method = method, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour m, string method)
        {
            invokes.RemoveAll(i => i.target == (object)m && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour m, string method)
        {
            return invokes.Any(i => i.target == (object)m && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeCall call in invokes.OrderBy(i => i.time).ToArray())
            {
                if (call.time > Time.time || !invokes.Contains(call)) continue;
                if (call.repeat > 0f) call.time += call.repeat; else invokes.Remove(call);
                if (!call.target.destroyed) CallByName(call.target, call.method, new object[0]);
            }
        }

        // ---- coroutines ----

        internal enum Wait { Frame, FixedUpdate, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour m, IEnumerator routine, string methodName)
        {
            if (!m.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + m.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(m, routine, methodName);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour m, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.owner == (object)m && which(co)) { co.done = true; coroutines.Remove(co); }
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; co.stack.Clear(); }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; coroutines.Remove(co); }
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null) { co.stack.Push(nested); continue; }
                co.Yield(y);
                return;
            }
        }

        static void ResumeCoroutines(Wait phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.Ready(phase)) Step(co);
        }

        // ---- scenes and prefab templates ----

        internal static void RequestSceneLoad(string name, LoadSceneMode mode)
        {
            pendingScene = name;
            pendingMode = mode;
        }

        static void ProcessSceneLoad()
        {
            if (pendingScene == null) return;
            string name = pendingScene;
            LoadSceneMode mode = pendingMode;
            pendingScene = null;
            Action builder;
            if (!sceneBuilders.TryGetValue(name, out builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in sceneObjects.ToArray())
                    if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
                destroyQueue.RemoveAll(d => !d.Key);
                activeScene = new Scene(name, sceneOrder.IndexOf(name));
                Time.SceneLoaded();
            }
            BeginBatch();
            try
            {
                builder();
                FillReferences(batch, 0);
            }
            finally { EndBatch(); }
            SceneManager.RaiseSceneLoaded(new Scene(name, sceneOrder.IndexOf(name)), mode);
        }

        static void BeginBatch() { batchDepth++; }

        static void EndBatch()
        {
            if (--batchDepth > 0) return;
            GameObject[] woken = batch.ToArray();
            batch.Clear();
            foreach (GameObject go in woken) go.pendingWake = false;
            foreach (GameObject go in woken)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray()) Activate(c);
        }

        /// <summary>Builds a prefab template: its objects stay out of the scene and never wake; Instantiate
        /// copies them into the scene.</summary>
        public static GameObject BuildTemplate(Func<GameObject> builder) { return BuildTemplate(builder, 0); }

        static GameObject BuildTemplate(Func<GameObject> builder, int depth)
        {
            List<GameObject> outer = templateObjects;
            templateObjects = new List<GameObject>();
            try
            {
                GameObject root = builder();
                FillReferences(templateObjects, depth);
                return root;
            }
            finally { templateObjects = outer; }
        }

        // ---- the references a scene would have set ----

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)))
                        yield return f;
        }

        /// <summary>Fills each serialized field left null: a string gets "", an array or list an empty one (their
        /// items stay as the builder left them), a [Serializable] class a new instance, a script the one of that
        /// type already in the scene, else (and always for engine components) a blank placeholder (a prefab
        /// template where the field's name says "prefab"; a collider disabled, taking no part in physics).
        /// Placeholders are filled the same way, three levels deep at most.</summary>
        static void FillReferences(List<GameObject> objects, int depth)
        {
            int before = objects.Count;
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour)) continue;
                    foreach (FieldInfo f in SerializedFields(c.GetType()))
                    {
                        if (f.GetValue(c) != null) continue;
                        Type t = f.FieldType;
                        if (t == typeof(string)) f.SetValue(c, "");
                        else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                        else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
                        else if (typeof(Object).IsAssignableFrom(t))
                        {
                            if (depth < 3) f.SetValue(c, Placeholder(t, f.Name, c, objects, depth));
                        }
                        else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute)) && !t.IsArray && !t.IsGenericType && t.Assembly == typeof(Engine).Assembly
                                 && t.GetConstructor(Type.EmptyTypes) != null)
                            f.SetValue(c, Activator.CreateInstance(t));
                    }
                }
            if (objects.Count > before && depth < 3) FillReferences(objects.GetRange(before, objects.Count - before), depth + 1);
        }

        static Object Placeholder(Type t, string fieldName, Component owner, List<GameObject> scope, int depth)
        {
            bool wantsPrefab = fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject))
            {
                if (t != typeof(GameObject) && !IsEngineType(t) && !wantsPrefab)
                {
                    IEnumerable<GameObject> pool = templateObjects != null ? (IEnumerable<GameObject>)scope : SceneObjects();
                    foreach (GameObject go in pool)
                    {
                        Component found = go.destroyed ? null : go.GetComponent(t);
                        if (found != null) return found;
                    }
                }
                Type concrete = Concrete(t);
                if (concrete == null) return null;
                GameObject blank;
                if (wantsPrefab)
                    blank = BuildTemplate(() =>
                    {
                        GameObject g = new GameObject(fieldName);
                        if (concrete != typeof(GameObject)) g.AddComponent(concrete);
                        return g;
                    }, depth + 1);
                else
                {
                    blank = new GameObject(fieldName);
                    blank.transform.SetParent(owner.transform, false);
                    if (concrete != typeof(GameObject)) blank.AddComponent(concrete);
                    Collider unset = blank.GetComponent<Collider>();
                    if (unset != null) unset.enabled = false;
                }
                return concrete == typeof(GameObject) ? (Object)blank : blank.GetComponent(t);
            }
            Type asset = Concrete(t);
            if (asset == null) return null;
            Object o = (Object)Activator.CreateInstance(asset, true);
            o.name = fieldName;
            return o;
        }

        /// <summary>Engine components (transforms, texts, buttons, colliders, ...) are wired one to a field in a
        /// scene, so such a field gets a placeholder of its own; a script's field gets the script already there.</summary>
        static bool IsEngineType(Type t)
        {
            string ns = t.Namespace ?? "";
            return ns.StartsWith("UnityEngine") || ns == "TMPro";
        }

        /// <summary>The type a placeholder takes for a field: the field's own, or a concrete one under it. A field of a
        /// bare base type (Object, Component, Behaviour, MonoBehaviour) names no kind of thing and stays null.</summary>
        static Type Concrete(Type t)
        {
            if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
            if (!t.IsAbstract && !t.IsInterface && (t.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) != null || t == typeof(GameObject)))
                return t;
            return t.Assembly.GetTypes().Where(s => t.IsAssignableFrom(s) && !s.IsAbstract && s.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) != null)
                .OrderBy(s => s.FullName).FirstOrDefault();
        }

        // ---- Instantiate ----

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object asset = original.CloneObject();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> copies = new List<Component>();
            BeginBatch();
            try
            {
                GameObject root = CopyTree(source, map, copies);
                root.name = source.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, worldSpace);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
                // Every field of each copied component is remapped here, serialized or not;
                // Unity's Instantiate carries over only serialized fields.
                foreach (Component copy in copies)
                    for (Type t = copy.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                        foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                        {
                            object v = f.GetValue(copy);
                            object nv = DeepCopy(v, map);
                            if (!ReferenceEquals(v, nv)) f.SetValue(copy, nv);
                        }
                return (Object)map[original];
            }
            finally { EndBatch(); }
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<Component> copies)
        {
            GameObject go = new GameObject(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            Transform st = source.transform;
            if (st.GetType() != typeof(Transform)) go.AddComponent(st.GetType());
            for (Type t = st.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if (f.Name != "children" && f.Name != "m_Parent") f.SetValue(go.transform, f.GetValue(st));
            map[source] = go;
            map[st] = go.transform;
            foreach (Component c in source.components)
            {
                if (c == st || c.destroyed) continue;
                MonoBehaviour m = c.CloneObject() as MonoBehaviour;
                Component copy = m ?? (Component)c.CloneObject();
                if (m != null) { m.awoken = false; m.started = false; m.enableSent = false; }
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                copies.Add(copy);
            }
            foreach (Transform child in st.children)
                CopyTree(child.gameObject, map, copies).transform.SetParent(go.transform, false);
            if (!source.activeSelf) go.SetActive(false);
            return go;
        }

        static object DeepCopy(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            object mapped;
            if (map.TryGetValue(v, out mapped)) return mapped;
            Type t = v.GetType();
            if (v is Object || t.IsValueType || v is string || v is Delegate || v is MemberInfo) return v;
            Array array = v as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                map[v] = copy;
                if (!t.GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(DeepCopy(array.GetValue(i), map), i);
                return copy;
            }
            if (t.Assembly != typeof(Engine).Assembly && (t.Namespace == null || !t.Namespace.StartsWith("System.Collections")))
                return v;
            object clone = memberwiseClone.Invoke(v, null);
            map[v] = clone;
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (FieldInfo f in bt.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                {
                    object fv = f.GetValue(clone);
                    object nv = DeepCopy(fv, map);
                    if (!ReferenceEquals(fv, nv)) f.SetValue(clone, nv);
                }
            return clone;
        }
    }
}
