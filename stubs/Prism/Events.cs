// Stands in for Prism's Prism.Events, which NuGet does not serve here: only what the project calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Prism.Events
{
	public interface IEventAggregator
	{
		TEventType GetEvent<TEventType>() where TEventType : new();
	}

	/// <summary>
	/// Hands out one instance per event type.
	/// </summary>
	public class EventAggregator : IEventAggregator
	{
		private readonly ConcurrentDictionary<Type, object> _events = new ConcurrentDictionary<Type, object>();

		public TEventType GetEvent<TEventType>() where TEventType : new()
		{
			return (TEventType)_events.GetOrAdd(typeof(TEventType), type => new TEventType());
		}
	}

	/// <summary>
	/// Calls its subscribers on the publishing thread; subscribing and publishing are safe across
	/// threads.
	/// </summary>
	public class PubSubEvent<TPayload>
	{
		private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

		public void Subscribe(Action<TPayload> action)
		{
			lock (_subscribers) _subscribers.Add(action);
		}

		public void Unsubscribe(Action<TPayload> action)
		{
			lock (_subscribers) _subscribers.Remove(action);
		}

		public void Publish(TPayload payload)
		{
			Action<TPayload>[] subscribers;
			lock (_subscribers) subscribers = _subscribers.ToArray();
			foreach (var subscriber in subscribers) subscriber(payload);
		}
	}
}
