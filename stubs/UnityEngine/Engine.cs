// Stand-in for the Unity engine's player loop (not the engine): the host (example/, tests/) registers
// scenes and steps frames; each frame runs physics, Start, Update, coroutines, Invokes and clip events,
// LateUpdate, then the end of the frame (WaitForEndOfFrame, a pending scene load, deferred destroys).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame lasts exactly this much unscaled time, so Run(1) steps 50 frames, whereas
        /// Unity's frame time varies.
        /// </summary>
        public const float FrameTime = 0.02f;

        internal class Invocation
        {
            public Component owner;
            public string method;
            public string argument;
            public string parameter;
            public float due;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static bool building;
        internal static int activeScene = -1;
        private static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static readonly List<KeyValuePair<int, AsyncOperation>> pendingScenes = new List<KeyValuePair<int, AsyncOperation>>();

        /// <summary>Lists a scene as the build settings would: its index, its name and the code that builds it.</summary>
        public static void RegisterScene(int index, string name, Action build)
        {
            scenes[index] = new KeyValuePair<string, Action>(name, build);
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / FrameTime); i++) Step();
        }

        public static void Step()
        {
            Time.unscaledDeltaTime = FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            // Physics moves once per frame with the scaled frame time, ahead of Start and Update,
            // unlike Unity, which runs fixed steps on their own clock, zero or several per frame.
            Physics.Step(Time.deltaTime);
            foreach (MonoBehaviour script in Scripts())
            {
                if (script.started || !Live(script)) continue;
                script.started = true;
                IEnumerator routine = Send(script, "Start") as IEnumerator;
                if (routine != null) StartRoutine(script, script.gameObject, routine);
            }
            Message("Update");
            RunRoutines(false);
            foreach (Invocation call in invokes.Where(i => Time.time >= i.due).ToList())
            {
                invokes.Remove(call);
                if (call.owner == null) continue;
                IEnumerable<Component> targets = call.owner is Animator ? call.owner.gameObject.components : new List<Component> { call.owner };
                foreach (MonoBehaviour script in targets.OfType<MonoBehaviour>().ToList())
                {
                    if (call.argument == null) Send(script, call.method); else Send(script, call.method, call.argument);
                }
            }
            Message("LateUpdate");
            RunRoutines(true);
            foreach (KeyValuePair<int, AsyncOperation> load in pendingScenes.ToList())
            {
                pendingScenes.Remove(load);
                LoadScene(load.Key, load.Value);
            }
            foreach (KeyValuePair<Object, float> entry in destroys.Where(d => Time.time >= d.Value).ToList())
            {
                destroys.Remove(entry);
                DestroyNow(entry.Key);
            }
        }

        /// <summary>Destroys everything and starts time, randomness and prefs afresh.</summary>
        public static void Reset()
        {
            objects.Where(o => o.transform.parent == null).ToList().ForEach(DestroyNow);
            routines.Clear();
            invokes.Clear();
            destroys.Clear();
            scenes.Clear();
            pendingScenes.Clear();
            activeScene = -1;
            Time.time = 0f;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            // A fixed seed makes every run repeat its random numbers, whereas Unity seeds its
            // generator randomly at startup.
            Random.InitState(1);
            PlayerPrefs.DeleteAll();
            Physics.contacts.Clear();
        }

        internal static AsyncOperation RequestScene(int index)
        {
            AsyncOperation operation = new AsyncOperation();
            pendingScenes.Add(new KeyValuePair<int, AsyncOperation>(index, operation));
            return operation;
        }

        internal static AsyncOperation RequestScene(string name)
        {
            return RequestScene(scenes.First(s => s.Value.Key == name).Key);
        }

        private static void LoadScene(int index, AsyncOperation operation)
        {
            objects.Where(o => o.transform.parent == null && !o.dontDestroyOnLoad).ToList().ForEach(DestroyNow);
            activeScene = index;
            int first = objects.Count;
            building = true;
            scenes[index].Value();
            building = false;
            objects.Skip(first).ToList().ForEach(o => o.components.ForEach(Wake));
            operation.isDone = true;
        }

        internal static bool Live(MonoBehaviour script)
        {
            return script != null && script.awoken && script.enabled && script.gameObject.activeInHierarchy;
        }

        private static List<MonoBehaviour> Scripts()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        private static void Message(string method)
        {
            foreach (MonoBehaviour script in Scripts())
            {
                if (script.started && Live(script)) Send(script, method);
            }
        }

        /// <summary>Calls a script's method by name, private ones too, as the engine's messages do.</summary>
        internal static object Send(MonoBehaviour target, string method, params object[] args)
        {
            string key = target.GetType().FullName + "." + method;
            MethodInfo info;
            if (!methods.TryGetValue(key, out info))
            {
                for (Type t = target.GetType(); t != null && info == null; t = t.BaseType)
                {
                    info = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == method && m.GetParameters().Length <= Math.Max(args.Length, 1));
                }
                methods[key] = info;
            }
            if (info == null) return null;
            try
            {
                return info.Invoke(target, info.GetParameters().Length == args.Length ? args : info.GetParameters().Select(p => p.DefaultValue).ToArray());
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        internal static void Wake(Component component)
        {
            MonoBehaviour script = component as MonoBehaviour;
            if (script == null || script.destroyed || !script.gameObject.activeInHierarchy) return;
            if (!script.awoken)
            {
                script.awoken = true;
                Send(script, "Awake");
            }
            if (script.enabled && !script.destroyed && script.gameObject.activeInHierarchy) Send(script, "OnEnable");
        }

        internal static void Disable(GameObject obj)
        {
            foreach (MonoBehaviour script in obj.components.OfType<MonoBehaviour>().ToList())
            {
                if (script.awoken && script.enabled) Send(script, "OnDisable");
            }
            routines.Where(r => r.host == obj).ToList().ForEach(r => r.stopped = true);
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
            {
                foreach (GameObject obj in Hierarchy(child.gameObject)) yield return obj;
            }
        }

        internal static GameObject Root(Object obj)
        {
            Transform t = obj is GameObject ? ((GameObject) obj).transform : ((Component) obj).transform;
            while (t.parent != null) t = t.parent;
            return t.gameObject;
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, GameObject host, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner, host = host, routine = routine };
            routines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopRoutines(MonoBehaviour owner)
        {
            routines.Where(r => r.owner == owner).ToList().ForEach(r => r.stopped = true);
        }

        private static void RunRoutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in routines.ToList())
            {
                if (!coroutine.stopped && Ready(coroutine, endOfFrame)) Advance(coroutine);
            }
            routines.RemoveAll(r => r.stopped);
        }

        private static bool Ready(Coroutine coroutine, bool endOfFrame)
        {
            object wait = coroutine.routine.Current;
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (wait is WaitForSeconds) return Time.time >= coroutine.resumeAt;
            if (wait is AsyncOperation) return ((AsyncOperation) wait).isDone;
            if (wait is WWW) return ((WWW) wait).isDone;
            if (wait is Coroutine) return ((Coroutine) wait).stopped;
            return true;
        }

        private static void Advance(Coroutine coroutine)
        {
            if (coroutine.host == null || !coroutine.host.activeInHierarchy)
            {
                coroutine.stopped = true;
                return;
            }
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                more = false;
            }
            if (!more) coroutine.stopped = true;
            else if (coroutine.routine.Current is WaitForSeconds) coroutine.resumeAt = Time.time + ((WaitForSeconds) coroutine.routine.Current).seconds;
        }

        internal static void Destroy(Object obj, float delay)
        {
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject root = obj as GameObject;
            if (root == null)
            {
                Component component = (Component) obj;
                MonoBehaviour script = component as MonoBehaviour;
                if (script != null && script.awoken)
                {
                    if (Live(script)) Send(script, "OnDisable");
                    Send(script, "OnDestroy");
                }
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                return;
            }
            List<GameObject> all = Hierarchy(root).ToList();
            all.Where(o => o.activeInHierarchy).ToList().ForEach(Disable);
            foreach (MonoBehaviour script in all.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
            {
                if (script.awoken) Send(script, "OnDestroy");
            }
            root.transform.SetParent(null, false);
            foreach (GameObject o in all)
            {
                o.destroyed = true;
                o.components.ForEach(c => c.destroyed = true);
                objects.Remove(o);
            }
        }

        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component) original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasBuilding = building;
            building = true;
            GameObject copy = Copy(source, map);
            building = wasBuilding;
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (Type t = pair.Key.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Every field, private ones too, is copied as it stands, and only
                        // references to cloned objects or inside Object arrays are redirected to
                        // the copies, so other lists are shared. Unity clones through
                        // serialization instead, giving copies their own serialized lists and not
                        // copying non-serialized fields.
                        field.SetValue(pair.Value, Map(field.GetValue(pair.Key), map));
                    }
                }
                if (pair.Key is Behaviour) ((Behaviour) pair.Value).enabled = ((Behaviour) pair.Key).enabled;
            }
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = parent == null ? source.transform.position : source.transform.localPosition;
            if (!building && copy.activeInHierarchy) Hierarchy(copy).ToList().ForEach(o => o.components.ForEach(Wake));
            return map[original];
        }

        private static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.up = source.transform.up;
            foreach (Component component in source.components.Skip(1))
            {
                map[component] = copy.Attach((Component) Activator.CreateInstance(component.GetType()));
            }
            foreach (Transform child in source.transform.children)
            {
                Copy(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static object Map(object value, Dictionary<Object, Object> map)
        {
            Object found;
            if (value is Object && map.TryGetValue((Object) value, out found)) return found;
            Object[] array = value as Object[];
            if (array == null) return value;
            array = (Object[]) array.Clone();
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] is Object && map.TryGetValue(array[i], out found)) array[i] = found;
            }
            return array;
        }
    }
}
