using System;
using System.Collections.Generic;

namespace Meldelin
{
    /// <summary>
    /// Static publish/subscribe hub. Handlers are kept per exact event type, in subscription order.
    /// Subscribing or unsubscribing from inside a handler is safe: a publish walks a snapshot of the
    /// handlers and skips any that were unsubscribed after it began.
    /// </summary>
    public static class EventSystem
    {
        /// <summary>
        /// One subscription: the handler, its owner, and whether it is dropped once the owner is a
        /// destroyed engine object.
        /// </summary>
        private class Subscription
        {
            public Delegate Handler;
            public object Owner;
            public bool AutoUnsubscribe;
            public bool Removed;
        }

        private static readonly Dictionary<Type, List<Subscription>> subscriptions = new Dictionary<Type, List<Subscription>>();

        /// <summary>
        /// Adds a handler for events of exactly type T. With autoUnsubscribe, a publish that finds
        /// the owner destroyed (a UnityEngine.Object that compares equal to null) drops the
        /// subscription instead of calling it.
        /// </summary>
        public static void Subscribe<T>(Action<T> handler, object owner, bool autoUnsubscribe = true)
        {
            if (handler == null)
            {
                return;
            }

            List<Subscription> list;
            if (!subscriptions.TryGetValue(typeof(T), out list))
            {
                list = new List<Subscription>();
                subscriptions.Add(typeof(T), list);
            }

            list.Add(new Subscription { Handler = handler, Owner = owner, AutoUnsubscribe = autoUnsubscribe });
        }

        /// <summary>
        /// Removes every subscription of this handler with this owner for events of type T.
        /// </summary>
        public static void Unsubscribe<T>(Action<T> handler, object owner)
        {
            List<Subscription> list;
            if (handler == null || !subscriptions.TryGetValue(typeof(T), out list))
            {
                return;
            }

            for (int i = list.Count - 1; i >= 0; i--)
            {
                Subscription sub = list[i];
                if (ReferenceEquals(sub.Owner, owner) && sub.Handler.Equals(handler))
                {
                    sub.Removed = true;
                    list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Calls every handler subscribed to type T, in subscription order. Handlers added during
        /// the publish are not called for this event.
        /// </summary>
        public static void Publish<T>(T evt)
        {
            List<Subscription> list;
            if (!subscriptions.TryGetValue(typeof(T), out list) || list.Count == 0)
            {
                return;
            }

            Subscription[] snapshot = list.ToArray();
            foreach (Subscription sub in snapshot)
            {
                if (sub.Removed)
                {
                    continue;
                }

                if (sub.AutoUnsubscribe && IsDestroyedOwner(sub.Owner))
                {
                    sub.Removed = true;
                    list.Remove(sub);
                    continue;
                }

                ((Action<T>)sub.Handler)(evt);
            }
        }

        /// <summary>
        /// True when the owner is an engine object that has been destroyed (it compares equal to
        /// null while the reference itself is still set).
        /// </summary>
        private static bool IsDestroyedOwner(object owner)
        {
            UnityEngine.Object engineObject = owner as UnityEngine.Object;
            return !ReferenceEquals(engineObject, null) && engineObject == null;
        }
    }
}
