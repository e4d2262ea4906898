using System;

namespace AndroidAccessControl.CODE
{
    /// <summary>
    /// Subscribes a handler that holds its subscriber only weakly: the handler is called with the
    /// subscriber while it lives, and removes itself from the event at the first raise after the
    /// subscriber is collected.
    /// </summary>
    public static class WeakEventManager
    {
        public static void SetAnyHandler<TSubscriber, TEventArgs>(TSubscriber subscriber,
            Action<EventHandler<TEventArgs>> add, Action<EventHandler<TEventArgs>> remove,
            Action<TSubscriber, TEventArgs> action) where TSubscriber : class
        {
            var subscriberRef = new WeakReference(subscriber);
            EventHandler<TEventArgs> handler = null;
            handler = (sender, e) =>
            {
                var target = subscriberRef.Target as TSubscriber;
                if (target != null)
                    action(target, e);
                else
                    remove(handler);
            };
            add(handler);
        }

        /// <summary>
        /// The same for events of the plain EventHandler type, such as a view's Click.
        /// </summary>
        public static void SetAnyHandler<TSubscriber>(TSubscriber subscriber,
            Action<EventHandler> add, Action<EventHandler> remove,
            Action<TSubscriber, EventArgs> action) where TSubscriber : class
        {
            var subscriberRef = new WeakReference(subscriber);
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                var target = subscriberRef.Target as TSubscriber;
                if (target != null)
                    action(target, e);
                else
                    remove(handler);
            };
            add(handler);
        }
    }
}
