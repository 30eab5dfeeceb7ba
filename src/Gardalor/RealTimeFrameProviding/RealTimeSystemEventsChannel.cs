using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// A subscriber to system events: the event types it wants (by their type's GUID) and its
	/// handler.
	/// </summary>
	public class SystemEventsSubscriber
	{
		public SelectedItems<Guid> SelectedEventTypes { get; private set; }

		public NewChannelEventEventHandler Handler { get; private set; }

		public SystemEventsSubscriber(SelectedItems<Guid> selectedEventTypes, NewChannelEventEventHandler handler)
		{
			if (selectedEventTypes == null)
				throw new ArgumentNullException("selectedEventTypes");
			if (handler == null)
				throw new ArgumentNullException("handler");

			SelectedEventTypes = selectedEventTypes;
			Handler = handler;
		}
	}

	/// <summary>
	/// System events (events of no channel) as they come in real time, to each subscriber by its id.
	/// </summary>
	public interface IRealTimeSystemEventsChannel
	{
		void SubscribeEvents(Guid subscriberId, SystemEventsSubscriber subscriber);

		void UnsubscribeEvents(Guid subscriberId);
	}

	/// <summary>
	/// Keeps the subscribers of system events and hands each event to those that selected its type.
	/// A subscriber id subscribed again replaces its former subscription. Derived channels learn of
	/// each change through UpdateSubscriptions (true: a subscriber came, false: one left), with
	/// SelectedItemsForAllSubscribers the event types anyone wants now.
	/// </summary>
	public abstract class RealTimeSystemEventsChannel : IRealTimeSystemEventsChannel
	{
		private readonly object _syncRoot = new object();

		protected readonly Dictionary<Guid, SystemEventsSubscriber> SystemEventsSubscribersMap = new Dictionary<Guid, SystemEventsSubscriber>();

		protected SelectedItems<Guid> SelectedItemsForAllSubscribers { get; private set; } = SelectedItems<Guid>.CreateNothing();

		public void SubscribeEvents(Guid subscriberId, SystemEventsSubscriber subscriber)
		{
			if (subscriber == null)
				throw new ArgumentNullException("subscriber");

			lock (_syncRoot)
			{
				SystemEventsSubscribersMap[subscriberId] = subscriber;
				UpdateSelectedItems();
				UpdateSubscriptions(true);
			}
		}

		public void UnsubscribeEvents(Guid subscriberId)
		{
			lock (_syncRoot)
			{
				if (!SystemEventsSubscribersMap.Remove(subscriberId))
					return;
				UpdateSelectedItems();
				UpdateSubscriptions(false);
			}
		}

		protected virtual void UpdateSubscriptions(bool subscribe)
		{
		}

		/// <summary>
		/// Each handler runs on the caller's thread; one that throws is logged and the others still
		/// get the event.
		/// </summary>
		protected void DistributeSystemEvent(object sender, NewChannelEventEventArgs e)
		{
			if (e == null || e.ChEvent == null || e.ChEvent.RawEvent == null)
				return;

			Guid eventType = e.ChEvent.RawEvent.GetType().GUID;
			List<SystemEventsSubscriber> subscribers;
			lock (_syncRoot)
			{
				subscribers = SystemEventsSubscribersMap.Values.Where(x => x.SelectedEventTypes.Contains(eventType)).ToList();
			}

			foreach (var subscriber in subscribers)
			{
				try
				{
					subscriber.Handler(sender, e);
				}
				catch (Exception ex)
				{
					ErrorLogger.LogException(ex, "System event handler failed");
				}
			}
		}

		private void UpdateSelectedItems()
		{
			SelectedItemsForAllSubscribers = SystemEventsSubscribersMap.Values.Aggregate(SelectedItems<Guid>.CreateNothing(), (all, x) => all.Union(x.SelectedEventTypes));
		}
	}
}
