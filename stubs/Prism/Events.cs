// Stand-in for Prism's event aggregator (Microsoft.Practices.Prism.Events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Microsoft.Practices.Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public class SubscriptionToken
    {
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Holds one event instance per event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase existing;
                if (!events.TryGetValue(typeof(TEventType), out existing))
                    events[typeof(TEventType)] = existing = new TEventType();
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
        protected readonly List<KeyValuePair<SubscriptionToken, object>> Subscriptions = new List<KeyValuePair<SubscriptionToken, object>>();

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (Subscriptions)
                Subscriptions.RemoveAll(s => s.Key == token);
        }
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var subscription = new Subscription
            {
                Action = new DelegateReference(action, keepSubscriberReferenceAlive),
                Filter = filter == null ? null : new DelegateReference(filter, keepSubscriberReferenceAlive),
                ThreadOption = threadOption,
                Context = SynchronizationContext.Current
            };
            var token = new SubscriptionToken();
            lock (Subscriptions)
                Subscriptions.Add(new KeyValuePair<SubscriptionToken, object>(token, subscription));
            return token;
        }

        public virtual void Publish(TPayload payload)
        {
            List<KeyValuePair<SubscriptionToken, object>> current;
            lock (Subscriptions)
                current = Subscriptions.ToList();
            foreach (var pair in current)
            {
                var subscription = (Subscription)pair.Value;
                var action = (Action<TPayload>)subscription.Action.Target;
                var filter = subscription.Filter == null ? null : (Predicate<TPayload>)subscription.Filter.Target;
                // A subscriber collected through a weak reference is dropped.
                if (action == null || (subscription.Filter != null && filter == null))
                {
                    Unsubscribe(pair.Key);
                    continue;
                }
                if (filter != null && !filter(payload))
                    continue;
                if (subscription.ThreadOption == ThreadOption.BackgroundThread)
                    ThreadPool.QueueUserWorkItem(_ => action(payload));
                else if (subscription.ThreadOption == ThreadOption.UIThread && subscription.Context != null)
                    subscription.Context.Post(_ => action(payload), null);
                else
                    action(payload);
            }
        }

        private sealed class Subscription
        {
            public DelegateReference Action;
            public DelegateReference Filter;
            public ThreadOption ThreadOption;
            public SynchronizationContext Context;
        }
    }

    /// <summary>Holds a delegate strongly, or only its target weakly.</summary>
    internal sealed class DelegateReference
    {
        private readonly Delegate strong;
        private readonly WeakReference weakTarget;
        private readonly MethodInfo method;
        private readonly Type type;

        public DelegateReference(Delegate @delegate, bool keepReferenceAlive)
        {
            if (keepReferenceAlive || @delegate.Target == null)
            {
                strong = @delegate;
                return;
            }
            weakTarget = new WeakReference(@delegate.Target);
            method = @delegate.Method;
            type = @delegate.GetType();
        }

        public Delegate Target
        {
            get
            {
                if (strong != null)
                    return strong;
                var target = weakTarget.Target;
                return target == null ? null : Delegate.CreateDelegate(type, target, method);
            }
        }
    }
}
