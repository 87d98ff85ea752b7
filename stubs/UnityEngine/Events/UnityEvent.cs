// Stand-in for Unity's engine (UnityEngine.Events): UnityAction and UnityEvent, whose Invoke calls the listeners added at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> _calls;

        private List<Delegate> Calls => _calls ??= new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null)
            {
                Calls.Add(call);
            }
        }

        protected void RemoveCall(Delegate call) => Calls.RemoveAll(c => c.Equals(call));

        // A listener added or removed during Invoke takes effect from the next Invoke.
        protected Delegate[] CallsToInvoke() => Calls.ToArray();

        public void RemoveAllListeners() => Calls.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Unlike Unity's UnityEvent, this stub has no RemoveListener, so a listener added here can
        /// only be dropped with RemoveAllListeners.
        /// </summary>
        public void AddListener(UnityAction call) => AddCall(call);

        public void Invoke()
        {
            foreach (UnityAction call in CallsToInvoke())
            {
                call();
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in CallsToInvoke())
            {
                call(arg0);
            }
        }
    }
}
