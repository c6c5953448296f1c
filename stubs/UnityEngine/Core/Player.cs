// Stand-in for the Unity player itself: scenes, script lifecycle and the frame loop (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        /// <summary>
        /// Run turns seconds into frames of this fixed thirtieth of a second, so one second gives
        /// 30 frames; the small tolerance there keeps float error from adding a 31st. In Unity a
        /// frame lasts as long as it really takes.
        /// </summary>
        internal const float Step = 1f / 30f;
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float rate;
            public object argument;
            public Animator source;
        }

        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static HashSet<int> buttonsPending = new HashSet<int>(), buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
        internal static HashSet<KeyCode> keysPending = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        internal static string activeScene = "";
        internal static int suspend;
        internal static bool inFrame;
        static string pendingScene;
        static AsyncOperation pendingOp;
        static long waitSeq;

        public static Vector3 MousePosition { get; set; }
        public static bool QuitRequested { get; set; }

        public static GameObject[] Roots
        {
            get { return objects.Where(o => o.transform.m_Parent == null).ToArray(); }
        }

        public static void AddScene(string name, Action build)
        {
            scenes[name] = build;
        }

        public static void AddResource(string path, Object asset)
        {
            if (asset is GameObject && !((GameObject)asset).m_Asset)
            {
                Prefab((GameObject)asset);
            }
            resources[path] = asset;
        }

        public static GameObject Prefab(GameObject go)
        {
            MarkAsset(go);
            go.transform.SetParent(null, false);
            return go;
        }

        public static void Press(int button)
        {
            buttonsPending.Add(button);
        }

        public static void PressKey(KeyCode key)
        {
            keysPending.Add(key);
        }

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        public static GameObject Find(string path)
        {
            var parts = path.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var root in Roots)
            {
                if (root.m_Name != parts[0])
                {
                    continue;
                }
                var t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                if (t != null)
                {
                    return t.m_GameObject;
                }
            }
            return null;
        }

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Ceiling(seconds / Step - 1e-4); n > 0; n--)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            inFrame = true;
            Time.Advance();
            buttonsUp = buttonsDown;
            buttonsDown = buttonsPending;
            buttonsPending = new HashSet<int>();
            keysDown = keysPending;
            keysPending = new HashSet<KeyCode>();
            foreach (var b in behaviours.ToArray())
            {
                Refresh(b);
            }
            for (bool again = true; again;)
            {
                again = false;
                foreach (var b in behaviours.ToArray())
                {
                    if (b.m_Live && !b.m_Started && !b.m_Destroyed)
                    {
                        b.m_Started = again = true;
                        var routine = Call(b, "Start") as IEnumerator;
                        if (routine != null && b.m_GameObject.activeInHierarchy)
                        {
                            b.StartCoroutine(routine);
                        }
                    }
                }
            }
            MouseDown();
            RunUpdates(false);
            RunInvokes();
            RunCoroutines(false);
            RunUpdates(true);
            inFrame = false;
            RunCoroutines(true);
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                DestroyNow(destroyQueue[i]);
            }
            destroyQueue.Clear();
            Purge();
            if (pendingScene != null)
            {
                LoadNow();
            }
        }

        static void MouseDown()
        {
            var cam = Camera.main;
            if (buttonsDown.Contains(0) && cam != null)
            {
                // Only 2D colliders under the main camera are tested here, while Unity's
                // OnMouseDown also reaches objects with 3D colliders.
                var hit = Physics2D.Raycast(cam.ScreenToWorldPoint(MousePosition), Vector2.zero);
                if (hit.collider != null)
                {
                    hit.collider.m_GameObject.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        static void RunUpdates(bool late)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (!b.m_Live || !b.m_Started || b.m_Destroyed)
                {
                    continue;
                }
                if (!b.m_Bound)
                {
                    b.m_Bound = true;
                    b.m_Update = Bind(b, "Update");
                    b.m_LateUpdate = Bind(b, "LateUpdate");
                }
                var action = late ? b.m_LateUpdate : b.m_Update;
                if (action != null)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        LogException(e);
                    }
                }
            }
        }

        static Action Bind(MonoBehaviour b, string name)
        {
            var m = FindMethod(b.GetType(), name);
            if (m == null)
            {
                return null;
            }
            if (m.ReturnType == typeof(void))
            {
                return (Action)Delegate.CreateDelegate(typeof(Action), b, m);
            }
            return () => m.Invoke(b, null);
        }

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (!inv.owner || Time.now < inv.due - 1e-6)
                {
                    continue;
                }
                if (inv.rate < 0f)
                {
                    invokes.Remove(inv);
                }
                else
                {
                    inv.due += Math.Max(inv.rate, Step);
                }
                if (!CallMessage(inv.owner, inv.method, inv.argument))
                {
                    Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
                }
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            // As Unity's delayed calls: what is due goes on in the order its wait was set.
            foreach (var c in coroutines.OrderBy(x => x.seq).ToArray())
            {
                if (!c.done && !c.owner)
                {
                    c.done = true;
                }
                if (!c.done && Ready(c, endOfFrame))
                {
                    Resume(c);
                    Wake(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        // Coroutines waiting on a finished one go on at once, in the same frame.
        static void Wake(Coroutine c)
        {
            if (c.done)
            {
                foreach (var w in coroutines.ToArray())
                {
                    if (!w.done && w.wait == c)
                    {
                        Resume(w);
                        Wake(w);
                    }
                }
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.wait is WaitForEndOfFrame)
            {
                return endOfFrame && Time.frameCount >= c.frame;
            }
            if (endOfFrame || Time.frameCount <= c.frame)
            {
                return false;
            }
            if (c.wait is WaitForSeconds)
            {
                return Time.now >= c.until - 1e-6;
            }
            if (c.wait is WaitForSecondsRealtime)
            {
                return Time.real >= c.until - 1e-6;
            }
            if (c.wait is Coroutine)
            {
                return ((Coroutine)c.wait).done;
            }
            if (c.wait is AsyncOperation)
            {
                return ((AsyncOperation)c.wait).isDone;
            }
            return true;
        }

        internal static void Resume(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    c.done = true;
                    return;
                }
                var e = c.stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    LogException(ex);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                var y = e.Current;
                if (y is Coroutine && ((Coroutine)y).done)
                {
                    continue;
                }
                if (y is IEnumerator)
                {
                    c.stack.Push((IEnumerator)y);
                    continue;
                }
                c.wait = y;
                c.seq = ++waitSeq;
                c.frame = Time.frameCount;
                if (y is WaitForEndOfFrame && !inFrame)
                {
                    c.frame++;
                }
                if (y is WaitForSeconds)
                {
                    c.until = Time.now + ((WaitForSeconds)y).seconds;
                }
                if (y is WaitForSecondsRealtime)
                {
                    c.until = Time.real + ((WaitForSecondsRealtime)y).seconds;
                }
                return;
            }
        }

        internal static void StopCoroutines(MonoBehaviour b)
        {
            foreach (var c in coroutines)
            {
                if (ReferenceEquals(c.owner, b))
                {
                    c.done = true;
                }
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour)
                {
                    Refresh((MonoBehaviour)c);
                }
                else if (c is Animator)
                {
                    ((Animator)c).Refresh();
                }
            }
            foreach (var child in go.transform.m_Children.ToArray())
            {
                RefreshTree(child.m_GameObject);
            }
        }

        // Brings a script in line with its object's state: Awake once active, then OnEnable/OnDisable.
        internal static void Refresh(MonoBehaviour b)
        {
            var go = b.m_GameObject;
            if (suspend > 0 || b.m_Destroyed || go.m_Destroyed || go.m_Asset)
            {
                return;
            }
            if (!b.m_Awoken)
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                b.m_Awoken = true;
                Call(b, "Awake");
            }
            bool want = b.enabled && go.activeInHierarchy && !b.m_Destroyed;
            if (want != b.m_Live)
            {
                b.m_Live = want;
                Call(b, want ? "OnEnable" : "OnDisable");
            }
            if (!go.activeInHierarchy)
            {
                StopCoroutines(b);
            }
        }

        internal static void Reparented(GameObject go)
        {
            var parent = go.transform.m_Parent;
            if (parent != null && parent.m_GameObject.m_Asset && !go.m_Asset)
            {
                MarkAsset(go);
            }
            if (suspend == 0)
            {
                RefreshTree(go);
            }
        }

        static void MarkAsset(GameObject go)
        {
            SetAsset(go);
            objects.RemoveAll(o => o.m_Asset);
            components.RemoveAll(c => c.m_GameObject.m_Asset);
            behaviours.RemoveAll(c => c.m_GameObject.m_Asset);
        }

        static void SetAsset(GameObject go)
        {
            go.m_Asset = true;
            foreach (var child in go.transform.m_Children)
            {
                SetAsset(child.m_GameObject);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (var c in go.m_Components.ToArray())
                {
                    if (!(c is Transform))
                    {
                        DestroyNow(c);
                    }
                }
                foreach (var child in go.transform.m_Children.ToArray())
                {
                    DestroyNow(child.m_GameObject);
                }
                go.m_Destroyed = go.transform.m_Destroyed = true;
                var parent = go.transform.m_Parent;
                if (parent != null)
                {
                    parent.m_Children.Remove(go.transform);
                }
                return;
            }
            var b = obj as MonoBehaviour;
            if (b != null)
            {
                if (b.m_Live)
                {
                    b.m_Live = false;
                    Call(b, "OnDisable");
                }
                if (b.m_Awoken)
                {
                    Call(b, "OnDestroy");
                }
                StopCoroutines(b);
            }
            var comp = obj as Component;
            if (comp is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
                return;
            }
            obj.m_Destroyed = true;
            if ((object)comp != null)
            {
                comp.m_GameObject.m_Components.Remove(comp);
            }
        }

        static void Purge()
        {
            objects.RemoveAll(o => o.m_Destroyed);
            components.RemoveAll(c => c.m_Destroyed);
            behaviours.RemoveAll(c => c.m_Destroyed);
            invokes.RemoveAll(i => !i.owner);
            coroutines.RemoveAll(c => c.done || !c.owner);
        }

        internal static AsyncOperation LoadScene(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            if (pendingOp != null)
            {
                pendingOp.isDone = true;
            }
            pendingScene = name;
            return pendingOp = new AsyncOperation();
        }

        static void LoadNow()
        {
            string name = pendingScene;
            var op = pendingOp;
            pendingScene = null;
            pendingOp = null;
            foreach (var root in Roots)
            {
                if (!root.m_DontDestroy)
                {
                    DestroyNow(root);
                }
            }
            Purge();
            activeScene = name;
            suspend++;
            try
            {
                scenes[name]();
            }
            catch (Exception e)
            {
                LogException(e);
            }
            finally
            {
                suspend--;
            }
            foreach (var b in behaviours.ToArray())
            {
                Refresh(b);
            }
            op.progress = 1f;
            op.isDone = true;
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> cache;
            if (!methods.TryGetValue(type, out cache))
            {
                methods[type] = cache = new Dictionary<string, MethodInfo>();
            }
            MethodInfo m;
            if (!cache.TryGetValue(name, out m))
            {
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                }
                cache[name] = m;
            }
            return m;
        }

        static object Call(MonoBehaviour b, string name)
        {
            var m = FindMethod(b.GetType(), name);
            return m == null ? null : Invoke(b, m, null);
        }

        static object Invoke(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(b, args);
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        // SendMessage/Invoke: the named method taking no argument or one that accepts the value.
        internal static bool CallMessage(MonoBehaviour b, string name, object value)
        {
            for (var t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Declared))
                {
                    if (m.Name != name)
                    {
                        continue;
                    }
                    var ps = m.GetParameters();
                    if (ps.Length == 0)
                    {
                        Invoke(b, m, null);
                        return true;
                    }
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    {
                        Invoke(b, m, new[] { value });
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Errors are logged here as a single line with the exception's type, its message and the
        /// first stack line; Unity's Debug.LogException keeps the exception with its whole stack
        /// trace.
        /// </summary>
        internal static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            var trace = (e.StackTrace ?? "").Split('\n').Select(s => s.Split('[')[0].Trim()).FirstOrDefault(s => s.Length > 0);
            Debug.LogError(e.GetType().Name + ": " + e.Message + (trace != null ? " (" + trace + ")" : ""));
        }
    }
}
