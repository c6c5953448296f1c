// Stand-in for Unity's GameObject (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true, m_Asset, m_DontDestroy;
        internal string m_Scene = Player.activeScene;
        Transform m_Transform;

        /// <summary>
        /// Any string is accepted here; Unity throws when a tag not defined in the project's tag
        /// manager is assigned.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            m_Name = name;
            Player.objects.Add(this);
            m_Transform = (Transform)Attach(typeof(Transform));
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components)
            {
                AddComponent(t);
            }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public bool activeSelf
        {
            get { return m_Active; }
        }

        public bool activeInHierarchy
        {
            get { return m_Active && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy); }
        }

        public Scene scene
        {
            get
            {
                var t = m_Transform;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return new Scene(t.m_GameObject.m_DontDestroy ? "DontDestroyOnLoad" : t.m_GameObject.m_Scene);
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active != value)
            {
                m_Active = value;
                Player.RefreshTree(this);
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public static GameObject Find(string name)
        {
            var parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var go in Player.objects)
            {
                if (parts.Length == 0 || go.m_Name != parts[parts.Length - 1] || !go.activeInHierarchy)
                {
                    continue;
                }
                var t = go.m_Transform;
                int i = parts.Length - 2;
                for (; i >= 0 && t.m_Parent != null && t.m_Parent.m_GameObject.m_Name == parts[i]; i--)
                {
                    t = t.m_Parent;
                }
                if (i < 0 && (!name.StartsWith("/") || t.m_Parent == null))
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Player.objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy);
        }

        internal Component Attach(Type type)
        {
            var c = (Component)FormatterServices.GetUninitializedObject(type);
            c.m_GameObject = this;
            m_Components.Add(c);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                try
                {
                    ctor.Invoke(c, null);
                }
                catch (TargetInvocationException e)
                {
                    Player.LogException(e);
                }
            }
            if (!m_Asset)
            {
                Player.components.Add(c);
                if (c is MonoBehaviour)
                {
                    Player.behaviours.Add((MonoBehaviour)c);
                }
            }
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    var old = m_Transform;
                    var rt = (RectTransform)Attach(componentType);
                    m_Components.Remove(rt);
                    m_Components[0] = rt;
                    rt.localPosition = old.localPosition;
                    rt.localRotation = old.localRotation;
                    rt.localScale = old.localScale;
                    rt.m_Parent = old.m_Parent;
                    if (rt.m_Parent != null)
                    {
                        rt.m_Parent.m_Children[rt.m_Parent.m_Children.IndexOf(old)] = rt;
                    }
                    rt.m_Children.AddRange(old.m_Children);
                    foreach (var child in rt.m_Children)
                    {
                        child.m_Parent = rt;
                    }
                    old.m_Destroyed = true;
                    Player.components.Remove(old);
                    m_Transform = rt;
                }
                return m_Transform;
            }
            var c = Attach(componentType);
            if (c is MonoBehaviour)
            {
                Player.Refresh((MonoBehaviour)c);
            }
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>()
        {
            return m_Components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            list.AddRange(go.m_Components.OfType<T>());
            foreach (var child in go.m_Transform.m_Children)
            {
                Collect(child.m_GameObject, includeInactive, list);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (t.m_GameObject.activeInHierarchy)
                {
                    var c = t.m_GameObject.GetComponent(typeof(T));
                    if (c != null)
                    {
                        return (T)(object)c;
                    }
                }
            }
            return default(T);
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Send(methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (var go in GetComponentsInChildren<Transform>(false).Select(t => t.m_GameObject))
            {
                any |= go.Send(methodName, parameter);
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        bool Send(string methodName, object value)
        {
            bool any = false;
            if (!activeInHierarchy)
            {
                return false;
            }
            foreach (var b in m_Components.OfType<MonoBehaviour>().ToArray())
            {
                any |= Player.CallMessage(b, methodName, value);
            }
            return any;
        }
    }
}
