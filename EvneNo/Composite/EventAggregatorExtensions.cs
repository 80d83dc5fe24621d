/*
 * Adds typed publish, subscribe and unsubscribe helpers to an event aggregator. Each helper
 * rejects a null aggregator with ArgumentNullException, fetches the event instance through
 * GetEvent<TEvent>(), and forwards to the matching method on that event.
 */
using Microsoft.Practices.Prism.Events;
using System;

namespace EvneNo.Composite
{
  public static class EventAggregatorExtensions
  {
    public static void Publish<TEvent, TPayload>(
       this IEventAggregator aggregator,
       TPayload payload = default(TPayload))
       where TEvent : CompositePresentationEvent<TPayload>, new()
    {
      if (aggregator == null)
      {
        throw new ArgumentNullException(nameof(aggregator));
      }
      aggregator.GetEvent<TEvent>().Publish(payload);
    }

    public static SubscriptionToken Subscribe<TEvent, TPayload>(
        this IEventAggregator aggregator,
        Action<TPayload> callback,
        bool keepSubscriberReferenceAlive = true,
        ThreadOption threadOption = ThreadOption.PublisherThread,
        Predicate<TPayload> filter = null)
        where TEvent : CompositePresentationEvent<TPayload>, new()
    {
      if (aggregator == null)
      {
        throw new ArgumentNullException(nameof(aggregator));
      }
      // The event's Subscribe takes the thread option before the keep-alive flag, the reverse of
      // this method's parameter order.
      return aggregator.GetEvent<TEvent>().Subscribe(callback, threadOption, keepSubscriberReferenceAlive, filter);
    }

    public static void Unsubscribe<TEvent, TPayload>(
        this IEventAggregator aggregator,
        SubscriptionToken token)
        where TEvent : CompositePresentationEvent<TPayload>, new()
    {
      if (aggregator == null)
      {
        throw new ArgumentNullException(nameof(aggregator));
      }
      aggregator.GetEvent<TEvent>().Unsubscribe(token);
    }
  }
}
