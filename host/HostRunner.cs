// The host's commands: run frames, press keys, click UI methods, fill fields and show what the game holds.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

namespace Host
{
    public class HostRunner
    {
        /// <summary>
        /// FlattenHierarchy adds the public and protected statics of base types; private members of
        /// base types are still not found.
        /// </summary>
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        public bool Finished { get; private set; }

        /// <summary>Starts the player: a fresh engine, the scenes registered, the first scene ("Loader") loaded.</summary>
        public void Start(string firstScene = "Loader")
        {
            // The invariant culture makes game code that parses or prints numbers use '.' as the
            // decimal point.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            Scenes.Register();
            Engine.Reset();
            if (firstScene != null) Engine.LoadScene(firstScene);
        }

        public void Frames(int n)
        {
            // The loop stops early once a quit is requested. Finished is only ever OR-ed here, so
            // once set it stays set.
            for (int i = 0; i < n && !Engine.quitRequested; i++) Engine.RunFrame();
            Finished |= Engine.quitRequested;
        }

        /// <summary>Runs one command line; a mistake prints one line and the host goes on.</summary>
        public void Execute(string line)
        {
            line = line.Trim();
            // Blank lines and # comments are skipped without being echoed.
            if (line.Length == 0 || line.StartsWith("#")) return;
            Console.WriteLine("> " + line);
            // The line is split only at the first space, so rest keeps its inner spaces: "type A.b
            // hello world" gives "type" and "A.b hello world".
            string[] parts = line.Split(new[] { ' ' }, 2);
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "frames": Frames(int.Parse(rest, CultureInfo.InvariantCulture)); break;
                    // Seconds are rounded up to frames. The 1e-3 stops float error from adding a
                    // frame: with a step of 0.02, a wait of 0.1 is 5 frames. A wait of zero or
                    // less runs no frame.
                    case "wait": Frames((int)Math.Ceiling(float.Parse(rest, CultureInfo.InvariantCulture) / Time.frameStep - 1e-3)); break;
                    // The key name is parsed before anything is pressed, so an unknown key presses
                    // nothing.
                    case "key": Input.PressKey(Key(rest)); Frames(1); Input.ReleaseKey(Key(rest)); break;
                    case "hold": Input.PressKey(Key(rest)); break;
                    case "release": Input.ReleaseKey(Key(rest)); break;
                    case "action": ReInput.PressAction(rest); Frames(1); ReInput.ReleaseAction(rest); break;
                    case "hold-action": ReInput.PressAction(rest); break;
                    case "release-action": ReInput.ReleaseAction(rest); break;
                    case "axis":
                        string[] av = rest.Split(' ');
                        if (av.Length != 2) throw new HostError("axis needs an action and a value");
                        // The axis is set both in Rewired and in Input, so code reading either one
                        // sees the value.
                        ReInput.SetAxis(av[0], float.Parse(av[1], CultureInfo.InvariantCulture));
                        Input.SetAxis(av[0], float.Parse(av[1], CultureInfo.InvariantCulture));
                        break;
                    case "mouse":
                        string[] xy = rest.Split(' ');
                        Input.SetMousePosition(new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0f));
                        break;
                    case "click": Click(rest); break;
                    case "type": Fill(rest, true); break;
                    // toggle and set both fill without raising onEndEdit; only type raises it.
                    case "toggle": Fill(rest, false); break;
                    case "set": Fill(rest, false); break;
                    case "show": Show(rest); break;
                    case "room": AddRoom(rest); break;
                    case "room-ends":
                        if (!PhotonServer.EndRoom(rest)) Console.WriteLine("no room " + rest + " of another player");
                        break;
                    case "room-fills":
                        if (!PhotonServer.FillRoom(rest)) Console.WriteLine("no room " + rest + " of another player");
                        break;
                    case "player-joins":
                        if (PhotonServer.PlayerJoins(rest) == null) Console.WriteLine("no player can join: not in an online room, or it is full");
                        break;
                    case "player-rpc": PlayerRpc(rest); break;
                    case "player-leaves":
                        if (!PhotonServer.PlayerLeaves(rest)) Console.WriteLine("no other player " + rest + " in the room");
                        break;
                    case "scene": SceneManager.LoadScene(rest); Frames(1); break;
                    // Finished is set here directly, whether or not Engine.quitRequested ever
                    // becomes true.
                    case "quit": Application.Quit(); Finished = true; break;
                    default: Console.WriteLine("unknown command: " + parts[0]); break;
                }
            }
            catch (HostError e) { Console.WriteLine(e.Message); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is InvalidCastException)
            {
                Console.WriteLine("bad arguments in: " + line);
            }
            catch (Exception e) when (e is TargetInvocationException && e.InnerException != null)
            {
                Debug.LogException(e.InnerException);
            }
        }

        class HostError : Exception
        {
            public HostError(string message) : base(message) { }
        }

        static KeyCode Key(string name)
        {
            KeyCode k;
            // Case is ignored. Enum.TryParse also accepts a plain number, even one that names no
            // key.
            if (!Enum.TryParse(name, true, out k)) throw new HostError("unknown key: " + name);
            return k;
        }

        static Type FindType(string name)
        {
            // Only the assembly that holds Engine is searched. A full name wins, then a
            // UnityEngine.Object type with that simple name, then any type with it.
            Type[] types = typeof(Engine).Assembly.GetTypes();
            Type t = types.FirstOrDefault(x => x.FullName == name) ?? types.FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x))
                     ?? types.FirstOrDefault(x => x.Name == name);
            if (t == null) throw new HostError("no type " + name);
            return t;
        }

        /// <summary>The object a path such as Type.member.member (or Type.list.2.member) leads to; the member before the last,
        /// with the last name.</summary>
        static object Resolve(string path, out MemberInfo last, out object owner)
        {
            string[] names = path.Split('.');
            int index;
            Type type = FindType(Indexed(names[0], out index));
            object current = null;
            // Only Component types are looked up among live objects. An index past the end gives
            // null, which is an error only when the next member is an instance member.
            if (typeof(Component).IsAssignableFrom(type))
            {
                current = Object.FindObjectsOfType(type).ElementAtOrDefault(index);
                if (current == null && names.Length > 1 && Member(type, names[1]) != null && !IsStatic(Member(type, names[1])))
                    throw new HostError("no active " + type.Name);
            }
            owner = current;
            last = null;
            for (int i = 1; i < names.Length; i++)
            {
                // The runtime type is used, so members declared only on a subclass are still
                // found. With no object, only statics can be reached.
                Type t = current != null ? current.GetType() : type;
                int item;
                if (current is IList && int.TryParse(names[i], out item))
                {
                    IList list = (IList)current;
                    if (item < 0 || item >= list.Count) throw new HostError(names[i] + " is out of range: " + list.Count + " items");
                    owner = current;
                    // After an index, last is null and owner is the list, so Fill cannot set a
                    // list item through SetMember.
                    last = null;
                    current = list[item];
                    if (current == null && i < names.Length - 1) throw new HostError("item " + names[i] + " is null");
                    continue;
                }
                MemberInfo m = Member(t, names[i]);
                if (m == null) throw new HostError("no member " + t.Name + "." + names[i]);
                owner = current;
                last = m;
                current = Get(m, IsStatic(m) ? null : current);
                // A null in the middle of the path stops here; a null at the end is returned.
                if (current == null && i < names.Length - 1) throw new HostError(names[i] + " is null");
            }
            return current;
        }

        /// <summary>Type[N]: the name, and N (0 when not given), the place among the active objects of that type.</summary>
        static string Indexed(string name, out int index)
        {
            index = 0;
            int open = name.IndexOf('[');
            if (open < 0 || !name.EndsWith("]")) return name;
            // "SpawnPoint[2]" gives "SpawnPoint" and 2. "X[]" makes int.Parse fail and is reported
            // as bad arguments.
            index = int.Parse(name.Substring(open + 1, name.Length - open - 2), CultureInfo.InvariantCulture);
            return name.Substring(0, open);
        }

        static MemberInfo Member(Type t, string name)
        {
            // A field wins over a property with the same name.
            return (MemberInfo)t.GetField(name, Members) ?? t.GetProperty(name, Members);
        }

        static bool IsStatic(MemberInfo m)
        {
            FieldInfo f = m as FieldInfo;
            return f != null ? f.IsStatic : ((PropertyInfo)m).GetMethod.IsStatic;
        }

        static object Get(MemberInfo m, object target)
        {
            FieldInfo f = m as FieldInfo;
            return f != null ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
        }

        static void SetMember(MemberInfo m, object target, string text)
        {
            FieldInfo f = m as FieldInfo;
            Type t = f != null ? f.FieldType : ((PropertyInfo)m).PropertyType;
            object v = Convert(text, t);
            if (f != null) f.SetValue(target, v); else ((PropertyInfo)m).SetValue(target, v);
        }

        static object Convert(string text, Type t)
        {
            if (t == typeof(string)) return text;
            if (t.IsEnum) return Enum.Parse(t, text, true);
            // Only "on", "1" and "true" (in any case) give true. "ON" gives false, and no text
            // makes this throw.
            if (t == typeof(bool)) return text == "on" || text == "1" || text.ToLowerInvariant() == "true";
            // global:: is needed because Get alone would mean this class's own static Get method.
            if (t == typeof(Color)) return global::Get.HexToColor(text);
            if (typeof(BaseEventData).IsAssignableFrom(t))
                return new PointerEventData(null) { button = (PointerEventData.InputButton)Enum.Parse(typeof(PointerEventData.InputButton), text, true), clickCount = 1 };
            MethodInfo own = t.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == t);
            // A type with an implicit conversion to itself is converted from the text of that
            // operator's parameter type, first match only.
            if (own != null) return own.Invoke(null, new[] { Convert(text, own.GetParameters()[0].ParameterType) });
            // A type that cannot be converted from a string throws InvalidCastException, which
            // Execute reports as bad arguments.
            return System.Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }

        /// <summary>room NAME key=value...: a room another player made; values are int, then bool, else text;
        /// max=N sets its max players (10 when not given).</summary>
        static void AddRoom(string rest)
        {
            string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) throw new HostError("room needs a NAME");
            Hashtable properties = new Hashtable();
            int max = 10;
            foreach (string pair in parts.Skip(1))
            {
                int eq = pair.IndexOf('='), i;
                bool b;
                // eq is -1 when there is no '=' and 0 when the key is empty; both are rejected.
                if (eq < 1) throw new HostError("room property needs key=value: " + pair);
                string key = pair.Substring(0, eq), text = pair.Substring(eq + 1);
                // A number is stored as an int before bool is tried: "007" becomes 7.
                // bool.TryParse ignores case.
                object value = int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? (object)i : bool.TryParse(text, out b) ? (object)b : text;
                // The other player's game publishes a password as its salted hash, as this one does.
                if (key == "password" && text.Length > 0) value = WhatTheBox.CxLauncher.PasswordHash(text, null);
                // A failed TryParse leaves i at 0, so "max=abc" gives 0. max is never stored among
                // the properties, and a repeated key keeps its last value.
                if (key == "max") max = i; else properties[key] = value;
            }
            if (!PhotonServer.AddRoom(parts[0], properties, max)) Console.WriteLine("room " + parts[0] + " exists already");
        }

        /// <summary>player-rpc NAME VIEWID METHOD [args]: another player's client calls an RPC on that view; arguments
        /// are int, then float, then true/false, else text ("quoted" when it holds spaces).</summary>
        static void PlayerRpc(string rest)
        {
            // The quotes are trimmed before the argument types are picked, so "12" in quotes still
            // becomes an int: a 3 Say "hi there" gives a, 3, Say and hi there.
            string[] parts = System.Text.RegularExpressions.Regex.Matches(rest, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
            if (parts.Length < 3) throw new HostError("player-rpc needs NAME VIEWID METHOD [args]");
            object[] args = parts.Skip(3).Select(text =>
            {
                int i;
                float f;
                bool b;
                // An int is tried before a float, so "3" is an int and "3.5" is a float.
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i
                    : float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : bool.TryParse(text, out b) ? (object)b : text;
            }).ToArray();
            if (!PhotonServer.PlayerSendsRpc(parts[0], int.Parse(parts[1], CultureInfo.InvariantCulture), parts[2], args))
                Console.WriteLine("no other player " + parts[0] + " or no view " + parts[1] + " in the room");
        }

        void Click(string rest)
        {
            string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int dot = parts[0].LastIndexOf('.');
            if (dot < 0) throw new HostError("click needs Type.Method or Type.member.Method");
            string path = parts[0].Substring(0, dot);
            int index = 0;
            // A path with no dot, or a type's full name, is a type. Any other path is resolved,
            // and the method is called on the value it leads to.
            Type type = path.IndexOf('.') < 0 || typeof(Engine).Assembly.GetTypes().Any(x => x.FullName == path) ? FindType(Indexed(path, out index)) : null;
            object target = null;
            if (type == null)
            {
                MemberInfo member;
                object owner;
                target = Resolve(path, out member, out owner);
                if (target == null) throw new HostError(path + " is null");
                type = target.GetType();
            }
            string name = parts[0].Substring(dot + 1);
            string[] args = parts.Skip(1).ToArray();
            MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length);
            if (method == null) throw new HostError("no method " + type.Name + "." + name + " taking " + args.Length + " arguments");
            if (!method.IsStatic && target == null)
            {
                // The index counts only enabled Behaviours among the active objects, so it can
                // differ from the index Resolve uses.
                target = Object.FindObjectsOfType(type).Where(o => !(o is Behaviour) || ((Behaviour)o).enabled).ElementAtOrDefault(index);
                if (target == null) throw new HostError("no active " + type.Name);
            }
            ParameterInfo[] ps = method.GetParameters();
            // Parameters with no given argument take their declared default values.
            object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            method.Invoke(target, values);
        }

        /// <summary>type, toggle and set: fill the control held in Type.field, raising its events, or set a plain value.</summary>
        void Fill(string rest, bool endEdit)
        {
            string[] parts = rest.Split(new[] { ' ' }, 2);
            // The text may hold spaces and is "" when nothing follows the path.
            string text = parts.Length > 1 ? parts[1] : "";
            MemberInfo member;
            object owner;
            object held = Resolve(parts[0], out member, out owner);
            // Assigning text does not raise onEndEdit, so type raises it by hand.
            if (held is InputField) { ((InputField)held).text = text; if (endEdit) ((InputField)held).onEndEdit.Invoke(text); }
            else if (held is Toggle) ((Toggle)held).isOn = (bool)Convert(text, typeof(bool));
            else if (held is Slider) ((Slider)held).value = float.Parse(text, CultureInfo.InvariantCulture);
            else if (held is Dropdown) ((Dropdown)held).value = int.Parse(text, CultureInfo.InvariantCulture);
            else if (member != null) SetMember(member, IsStatic(member) ? null : owner, text);
            else throw new HostError("nothing to fill at " + parts[0]);
        }

        void Show(string path)
        {
            MemberInfo member;
            object owner;
            object v = Resolve(path, out member, out owner);
            Console.WriteLine(path + " = " + Describe(v));
        }

        static string Describe(object v)
        {
            // Unity's overloaded bool makes a destroyed object count as null.
            if (v == null || (v is Object && !(Object)v)) return "null";
            if (v is Text) return "\"" + ((Text)v).text + "\"";
            if (v is TMP_Text) return "\"" + ((TMP_Text)v).text + "\"";
            if (v is InputField) return "\"" + ((InputField)v).text + "\"";
            if (v is Toggle) return ((Toggle)v).isOn ? "on" : "off";
            if (v is Slider) return ((Slider)v).value.ToString(CultureInfo.InvariantCulture);
            if (v is Dropdown)
            {
                Dropdown d = (Dropdown)v;
                // A value past the options shows only the number.
                return d.value + (d.value < d.options.Count ? " (" + d.options[d.value].text + ")" : "");
            }
            // Transform and string are checked before IEnumerable; otherwise a Transform would
            // list its children and a string its characters.
            if (v is Transform) return ((Transform)v).name + " at " + ((Transform)v).position;
            if (v is GameObject) return ((GameObject)v).name + (((GameObject)v).activeInHierarchy ? " (active)" : " (inactive)");
            if (v is string) return "\"" + v + "\"";
            if (v is IEnumerable)
            {
                object[] items = ((IEnumerable)v).Cast<object>().ToArray();
                return items.Length + " [" + string.Join(", ", items.Select(Describe)) + "]";
            }
            return System.Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }
}
