// Stand-in for the Unity engine's events (UnityEngine.Events: UnityAction, UnityEvent, UnityEvent<T>): runtime
// listeners plus persistent listeners (target object and method name) that prefab data wires up.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A persistent listener: a public method, called by name on a target object.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    /// <summary>
    /// Shared part of every event. Persistent listeners are serialized (Instantiate copies them, pointing at
    /// the copies); runtime listeners are not, as in the engine. Invoke runs the persistent listeners first,
    /// then the runtime ones, each over a snapshot of its list. A listener whose target object has been
    /// destroyed is skipped.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        private List<Delegate> runtimeCalls = new List<Delegate>();

        private List<Delegate> RuntimeCalls
        {
            get
            {
                if (runtimeCalls == null)
                {
                    runtimeCalls = new List<Delegate>();
                }
                return runtimeCalls;
            }
        }

        /// <summary>Host hook for the prefab loader: call target's public method `methodName` on Invoke.</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            if (m_PersistentCalls == null)
            {
                m_PersistentCalls = new List<PersistentCall>();
            }
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        public void RemoveAllListeners()
        {
            RuntimeCalls.Clear();
        }

        internal void AddCall(Delegate call)
        {
            if (call != null)
            {
                RuntimeCalls.Add(call);
            }
        }

        /// <summary>Calls the persistent listeners; `args` is empty or holds the event's one argument.</summary>
        internal void InvokePersistentCalls(Type argType, object[] args)
        {
            if (m_PersistentCalls == null)
            {
                return;
            }
            foreach (PersistentCall call in new List<PersistentCall>(m_PersistentCalls))
            {
                if (call == null || call.target == null || string.IsNullOrEmpty(call.methodName))
                {
                    continue;
                }
                InvokePersistent(call, argType, args);
            }
        }

        /// <summary>The runtime listeners to call now: a snapshot, without those of destroyed objects.</summary>
        internal List<Delegate> LiveRuntimeCalls()
        {
            List<Delegate> live = new List<Delegate>();
            foreach (Delegate call in RuntimeCalls)
            {
                if (call.Target is Object target && target == null)
                {
                    continue;
                }
                live.Add(call);
            }
            return live;
        }

        private static void InvokePersistent(PersistentCall call, Type argType, object[] args)
        {
            Type type = call.target.GetType();
            if (argType != null)
            {
                MethodInfo withArg = type.GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, null,
                    new[] { argType }, null);
                if (withArg != null)
                {
                    Invoke(withArg, call.target, args);
                    return;
                }
            }
            MethodInfo noArgs = type.GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, null,
                Type.EmptyTypes, null);
            if (noArgs == null)
            {
                throw new MissingMethodException(type.FullName, call.methodName);
            }
            Invoke(noArgs, call.target, new object[0]);
        }

        private static void Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void Invoke()
        {
            InvokePersistentCalls(null, new object[0]);
            foreach (Delegate call in LiveRuntimeCalls())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls(typeof(T0), new object[] { arg0 });
            foreach (Delegate call in LiveRuntimeCalls())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
