// Stand-in for UnityEngine.Events: UnityEvent with the persistent calls a scene wires (kept and
// copied like Unity's serialized calls) and the listeners code adds at run time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        /// <summary>The fixed argument, or null to pass on the event's own value.</summary>
        public object[] arguments;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> m_listeners = new List<Delegate>();

        public void AddPersistentListener(Object target, string method, object[] args)
            => m_PersistentCalls.Add(new PersistentCall { target = target, methodName = method, arguments = args });
        public void RemoveAllListeners() => m_listeners.Clear();

        protected void InvokeAll(object[] value)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (!call.target) continue;
                var m = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .First(x => x.Name == call.methodName && x.GetParameters().Length == (call.arguments ?? value).Length);
                m.Invoke(call.target, call.arguments ?? value);
            }
            // A listener's exception reaches the caller wrapped in TargetInvocationException by
            // DynamicInvoke; Unity calls the typed delegate itself, so there the exception arrives
            // unwrapped.
            foreach (var d in m_listeners.ToArray()) d.DynamicInvoke(value);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_listeners.Add(call);
        public void RemoveListener(UnityAction call) => m_listeners.Remove(call);
        public void Invoke() => InvokeAll(new object[0]);
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_listeners.Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }
}
