// Stand-in for the uFrame IOC container (the framework is not available here).
using System;
using System.Collections.Generic;
using System.Reflection;
using uFrame.Kernel;

namespace uFrame.IOC
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InjectAttribute : Attribute
    {
    }

    public interface IUFrameContainer
    {
        T Resolve<T>(string name = null, bool requireInstance = false, object[] args = null) where T : class;
        void Inject(object obj);
    }

    internal class UFrameContainer : IUFrameContainer
    {
        readonly Dictionary<KeyValuePair<Type, string>, object> instances = new Dictionary<KeyValuePair<Type, string>, object>();
        internal readonly List<ISystemService> Services = new List<ISystemService>();

        /// <summary>
        /// Returns only registered instances: requireInstance and args are ignored and nothing is
        /// built, so an unregistered type gives null, unlike uFrame, which can create mapped types.
        /// </summary>
        public T Resolve<T>(string name = null, bool requireInstance = false, object[] args = null) where T : class
        {
            return Resolve(typeof(T), name) as T;
        }

        internal object Resolve(Type type, string name = null)
        {
            object instance;
            return instances.TryGetValue(new KeyValuePair<Type, string>(type, name), out instance) ? instance : null;
        }

        internal void RegisterInstance(Type type, object instance, string name = null)
        {
            instances[new KeyValuePair<Type, string>(type, name)] = instance;
        }

        public void Inject(object obj)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = obj.GetType(); t != null; t = t.BaseType)
            {
                foreach (var member in t.GetMembers(flags))
                {
                    if (!member.IsDefined(typeof(InjectAttribute), true))
                    {
                        continue;
                    }
                    var field = member as FieldInfo;
                    var property = member as PropertyInfo;
                    // Always resolves by member type with a null name; uFrame's Inject attribute
                    // can carry a name, which this attribute lacks.
                    var value = Resolve(field != null ? field.FieldType : property.PropertyType);
                    if (value == null)
                    {
                        continue;
                    }
                    if (field != null)
                    {
                        field.SetValue(obj, value);
                    }
                    else if (property.CanWrite)
                    {
                        property.SetValue(obj, value, null);
                    }
                }
            }
        }
    }
}
