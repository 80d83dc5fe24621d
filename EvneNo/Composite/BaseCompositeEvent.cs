/*
 * Lets an event type publish, subscribe and unsubscribe itself through static calls. TEvent is the
 * deriving class, so the aggregator hands back that event's shared instance. Each call resolves
 * the aggregator and forwards to the extension methods.
 */
using System;
using EvneNo.Unity;
using Microsoft.Practices.Prism.Events;

namespace EvneNo.Composite
{
  public class BaseCompositeEvent<TEvent, TPayload> : CompositePresentationEvent<TPayload>
    where TEvent :BaseCompositeEvent<TEvent, TPayload>, new()
  {
    private static IEventAggregator EventAggregator
    {
      // Resolved anew on every access, never cached.
      get { return UnityContainerProvider.Resolve<IEventAggregator>(); }
    }

    public static void Notify(TPayload payload)
    {
      EventAggregator.Publish<TEvent, TPayload>(payload);
    }

    public static SubscriptionToken On(
        Action<TPayload> callback,
        bool keepSubscriberReferenceAlive = true,
        ThreadOption threadOption = ThreadOption.PublisherThread,
        Predicate<TPayload> filter = null)
    {
      return EventAggregator.Subscribe<TEvent, TPayload>(callback, keepSubscriberReferenceAlive, threadOption, filter);
    }

    public static void Remove(SubscriptionToken token)
    {
      EventAggregator.Unsubscribe<TEvent, TPayload>(token);
    }
  }
}
