// Stand-in for the Unity engine's UnityEvent: listeners called in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private List<UnityAction> lstCalls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            lstCalls.Add(call);
        }

        /// <summary>
        /// Only listeners added in code are called here; Unity's UnityEvent also calls listeners
        /// set up in the Inspector.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction call in lstCalls.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        private List<UnityAction<T0>> lstCalls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            lstCalls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in lstCalls.ToArray()) call(arg0);
        }
    }
}
