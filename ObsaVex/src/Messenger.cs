/*
 * Provides a process-wide publish/subscribe hub keyed by the message's static type. Subscribe
 * wraps each handler as a weak reference to its target plus its MethodInfo, so a subscription does
 * not keep the target alive. Publish calls every live handler registered for exactly that type and
 * then prunes handlers whose targets were collected. A single lock guards all access to the shared
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ObsaVex
{
public static class Messenger
{
    /// <summary>
    /// There is no unsubscribe; subscribing the same handler twice stores two entries, and it then
    /// runs twice per publish.
    /// </summary>
    public static void Subscribe<T>(Action<T> action)
    {
        lock (locker)
        {
            Type type = typeof(T);
            MessageAction<T> action2 = new MessageAction<T>(action);
            List<IMessageAction> list;
            if (!actions.TryGetValue(typeof(T), out list))
            {
                list = new List<IMessageAction>();
                actions.Add(type, list);
            }

            list.Add(action2);
        }
    }

    /// <summary>
    /// Returns false only when no list exists for exactly typeof(T); a subtype's or base type's
    /// subscribers are not reached. It returns true even if every handler turned out to be dead.
    /// </summary>
    public static bool Publish<T>(T data)
    {
        lock (locker)
        {
            List<IMessageAction> list;
            if (!actions.TryGetValue(typeof(T), out list))
            {
                return false;
            }

            // Dead entries are collected here and removed after the loop, which runs over a
            // snapshot so that handlers may subscribe or publish.
            List<IMessageAction> list2 = null;
            foreach (IMessageAction item in list.ToArray())
            {
                // Handlers run while the lock is held; an exception thrown by a handler surfaces
                // wrapped by MethodInfo.Invoke and stops the remaining handlers and the cleanup.
                if (!item.Invoke(data))
                {
                    if (list2 == null)
                    {
                        list2 = new List<IMessageAction>();
                    }

                    list2.Add(item);
                }
            }

            if (list2 != null)
            {
                foreach (IMessageAction item2 in list2)
                {
                    list.Remove(item2);
                }

                // Removing the emptied list makes later publishes of that type return false until
                // someone subscribes again.
                if (list.Count == 0)
                {
                    actions.Remove(typeof(T));
                }
            }
        }
        return true;
    }

    private static readonly object locker = new object();
    /// <summary>
    /// Maps each message type to its handlers in subscription order; it is read and written only
    /// under locker.
    /// </summary>
    private static Dictionary<Type, List<IMessageAction>> actions = new Dictionary<Type, List<IMessageAction>>();

    //=========================================================================
    // Helpers
    //=========================================================================

    private class MessageAction<T> : IMessageAction
    {
        private WeakReference target;
        private MethodInfo method;

        public MessageAction(Action<T> action)
        {
            target = new WeakReference(action.Target);
            method = action.Method;
        }

        /// <summary>
        /// Returns false once the target has been collected, which tells Publish to drop the entry.
        /// </summary>
        public bool Invoke(object data)
        {
            if (!target.IsAlive)
            {
                return false;
            }
            method.Invoke(target.Target, new object[] { data });
            return true;
        }
    }
        
    private interface IMessageAction
    {
        bool Invoke( Object data );
    }
}
}
