// Stand-in for UnityEngine.Events: events with persistent (scene-wired) listeners and runtime ones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityStubs;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        sealed class PersistentCall
        {
            public Object target;
            public string method;
            public object[] args;
        }

        readonly List<PersistentCall> persistent = new List<PersistentCall>();
        readonly List<Delegate> runtime = new List<Delegate>();

        /// <summary>What the editor saves with a scene: target object, method name and optional fixed arguments.</summary>
        public void AddPersistentListener(Object target, string methodName, params object[] args)
            => persistent.Add(new PersistentCall { target = target, method = methodName, args = args });

        public int GetPersistentEventCount() => persistent.Count;
        public Object GetPersistentTarget(int index) => persistent[index].target;
        public string GetPersistentMethodName(int index) => persistent[index].method;

        internal void CopyPersistentFrom(UnityEventBase other, Dictionary<Object, Object> map)
        {
            foreach (var p in other.persistent)
                persistent.Add(new PersistentCall { target = p.target is object && map.TryGetValue(p.target, out var t) ? t : p.target, method = p.method, args = p.args });
        }

        protected void AddRuntime(Delegate d) => runtime.Add(d);
        public void RemoveAllListeners() => runtime.Clear();

        protected void InvokeAll(object[] dynamicArgs)
        {
            foreach (var p in persistent.ToArray())
            {
                if (p.target == null) continue;
                var methods = p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == p.method).ToArray();
                var args = p.args != null && p.args.Length > 0 ? p.args : dynamicArgs;
                var method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (method == null) { Debug.LogError($"Missing method {p.target.GetType().Name}.{p.method}"); continue; }
                try { method.Invoke(p.target, method.GetParameters().Length == 0 ? null : args); }
                catch (TargetInvocationException e) { Engine.Report(e.InnerException); }
            }
        }

        protected Delegate[] Runtime => runtime.ToArray();
    }

    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddRuntime(call);
        public void Invoke()
        {
            InvokeAll(new object[0]);
            foreach (UnityAction a in Runtime) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        /// <summary>
        /// Invoke here calls only the persistent listeners, and this class has no AddListener.
        /// Unity's UnityEvent&lt;T0&gt; also accepts runtime listeners through AddListener and
        /// calls them on Invoke.
        /// </summary>
        public void Invoke(T0 arg0)
        {
            InvokeAll(new object[] { arg0 });
        }
    }
}
