// Stand-in for Unity's Object (identity, destruction, Instantiate, Find), the engine is not available here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public class Object
    {
        static int s_NextId;

        [NonSerialized] internal int m_Id = ++s_NextId;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal string m_Name = "";

        public string name
        {
            get
            {
                var c = this as Component;
                return c != null && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
            }
            set
            {
                var c = this as Component;
                if (c != null && c.m_GameObject != null)
                {
                    c.m_GameObject.m_Name = value;
                }
                else
                {
                    m_Name = value;
                }
            }
        }

        public int GetInstanceID()
        {
            return m_Id;
        }

        public override int GetHashCode()
        {
            return m_Id;
        }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (other != null && ReferenceEquals(o, null))
            {
                return false;
            }
            return this == o;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static void Destroy(Object obj)
        {
            if (obj)
            {
                Player.destroyQueue.Add(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go == null)
            {
                return;
            }
            // The topmost ancestor is marked even when target is a child, whereas Unity keeps only
            // root objects and warns when given one that is not.
            var t = go.transform;
            while (t.m_Parent != null)
            {
                t = t.m_Parent;
            }
            t.m_GameObject.m_DontDestroy = true;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                return Player.objects.Where(o => o.activeInHierarchy).ToArray();
            }
            return Player.components.Where(c => type.IsInstanceOfType(c) && c.m_GameObject.activeInHierarchy).ToArray();
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, true, position, rotation);
        }

        static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var comp = original as Component;
            var go = comp != null ? comp.m_GameObject : original as GameObject;
            if (go == null)
            {
                // An asset that is neither a GameObject nor a Component is copied shallowly here,
                // so reference fields such as arrays stay shared with the original; Unity copies
                // its serialized data.
                var copy = (Object)original.MemberwiseClone();
                copy.m_Id = ++s_NextId;
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root;
            Player.suspend++;
            try
            {
                root = CloneTree(go, map);
                foreach (var pair in map.ToArray())
                {
                    if (pair.Key is Component)
                    {
                        CopyFields(pair.Key, pair.Value, map, 0);
                    }
                }
                root.m_Name = go.m_Name + "(Clone)";
                root.transform.localPosition = place ? position : go.transform.position;
                root.transform.localRotation = place ? rotation : go.transform.rotation;
            }
            finally
            {
                Player.suspend--;
            }
            Player.RefreshTree(root);
            return comp != null ? map[comp] : root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.m_Name);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.m_Active = src.m_Active;
            if (src.transform is RectTransform)
            {
                dst.AddComponent(typeof(RectTransform));
            }
            map[src] = dst;
            foreach (var c in src.m_Components)
            {
                map[c] = c is Transform ? dst.transform : dst.Attach(c.GetType());
            }
            foreach (var child in src.transform.m_Children)
            {
                var t = CloneTree(child.m_GameObject, map).transform;
                t.m_Parent = dst.transform;
                dst.transform.m_Children.Add(t);
            }
            return dst;
        }

        // Copies what Unity would serialize: plain values, Object references (remapped into the clone),
        // arrays and lists of those, and [Serializable] classes; other references keep the clone's own value.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsNotSerialized)
                    {
                        continue;
                    }
                    object v = f.GetValue(src), r = null;
                    if (v == null ? typeof(Object).IsAssignableFrom(f.FieldType) : TryCopy(v, map, depth, out r))
                    {
                        f.SetValue(dst, v == null ? null : r);
                    }
                }
            }
        }

        static bool TryCopy(object v, Dictionary<Object, Object> map, int depth, out object r)
        {
            r = v;
            if (v == null)
            {
                return true;
            }
            var t = v.GetType();
            var o = v as Object;
            if (o != null)
            {
                Object m;
                r = map.TryGetValue(o, out m) ? m : o;
                return true;
            }
            if (t.IsValueType || v is string)
            {
                return true;
            }
            if (depth > 7 || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                var a = (Array)v;
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e;
                    if (!CopyElement(t.GetElementType(), a.GetValue(i), map, depth, out e))
                    {
                        return false;
                    }
                    n.SetValue(e, i);
                }
                r = n;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v)
                {
                    object e;
                    if (!CopyElement(t.GetGenericArguments()[0], x, map, depth, out e))
                    {
                        return false;
                    }
                    n.Add(e);
                }
                r = n;
                return true;
            }
            var ns = t.Namespace ?? "";
            if (t.IsClass && !ns.StartsWith("System") && (t.IsSerializable || ns.StartsWith("UnityEngine")))
            {
                r = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
                CopyFields(v, r, map, depth + 1);
                return true;
            }
            return false;
        }

        static bool CopyElement(Type elementType, object v, Dictionary<Object, Object> map, int depth, out object r)
        {
            r = null;
            if (elementType.IsInterface || elementType == typeof(object))
            {
                return false;
            }
            return v == null || TryCopy(v, map, depth + 1, out r);
        }
    }
}
