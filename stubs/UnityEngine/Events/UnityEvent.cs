// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction), the engine is not available here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        class PersistentCall
        {
            public Object target;
            public string methodName;
            public object argument;
        }

        readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount()
        {
            return persistentCalls.Count;
        }

        public string GetPersistentMethodName(int index)
        {
            return persistentCalls[index].methodName;
        }

        // Stand-in only: a call wired in the scene file (the player sets these up in code).
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }

        /// <summary>
        /// Each stored call runs here whenever its target is not null; Unity also skips calls whose
        /// state is Off.
        /// </summary>
        protected void InvokePersistent(object[] eventArgs)
        {
            foreach (var call in persistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                // The method is found here by name and argument count, retrying with no arguments;
                // Unity selects it by the listener mode saved with the call.
                var args = call.argument != null ? new[] { call.argument } : eventArgs;
                var method = FindMethod(call.target.GetType(), call.methodName, args.Length);
                if (method == null && args.Length > 0 && call.argument == null)
                {
                    args = new object[0];
                    method = FindMethod(call.target.GetType(), call.methodName, 0);
                }
                if (method == null)
                {
                    Debug.LogError("UnityEvent: no public method " + call.target.GetType().Name + "." + call.methodName);
                    continue;
                }
                var parameters = method.GetParameters();
                var pass = args.Select((a, i) => a == null || parameters[i].ParameterType.IsInstanceOfType(a)
                    ? a : Convert.ChangeType(a, parameters[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
                try
                {
                    method.Invoke(call.target, pass);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.RemoveAll(l => l == call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var listener in listeners.ToArray())
            {
                listener();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.RemoveAll(l => l == call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var listener in listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}
