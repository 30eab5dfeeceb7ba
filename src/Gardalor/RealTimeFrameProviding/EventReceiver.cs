using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// Kinds of channel events a receiver asks its source for.
    /// </summary>
    [Flags]
    public enum ChannelEventTypes
    {
        None = 0,
        All = -1
    }

    /// <summary>
    /// Receives one channel's events and passes each on to the listeners of ChannelEventCame while it is
    /// started; events that come while it is stopped are dropped. Subclasses attach it to where the
    /// events come from (StartReceiving/StopReceiving) and hand them in through FireEvent.
    /// </summary>
    public class EventReceiver : IDisposable
    {
        private readonly object _syncRoot = new object();

        private volatile bool _active;

        public EventReceiver(Guid channelId)
        {
            ChannelId = channelId;
        }

        public event NewChannelEventEventHandler ChannelEventCame;

        public Guid ChannelId { get; private set; }

        public bool Active
        {
            get { return _active; }
        }

        public ChannelEventTypes ReceivingChannelEventTypes { get; private set; }

        public void Start()
        {
            lock (_syncRoot)
                _active = true;
        }

        public void Stop()
        {
            lock (_syncRoot)
                _active = false;
        }

        public virtual void StartReceiving()
        {
            Start();
        }

        public virtual void StopReceiving()
        {
            Stop();
        }

        public virtual void ApplyChannelEventTypes(ChannelEventTypes receivingChannelEventTypes)
        {
            ReceivingChannelEventTypes = receivingChannelEventTypes;
        }

        protected void FireEvent(NewChannelEventEventArgs e)
        {
            if (!_active)
                return;
            var handler = ChannelEventCame;
            if (handler != null)
                handler(this, e);
        }

        public void Dispose()
        {
            StopReceiving();
        }
    }

    /// <summary>
    /// The receiver of a channel served by this server: the server generates the channel's events itself
    /// and hands them in here.
    /// </summary>
    public class ServerEventReceiver : EventReceiver
    {
        public ServerEventReceiver(Guid channelId)
            : base(channelId)
        {
        }

        public void GenerateEvent(CoreEvent coreEvent)
        {
            FireEvent(new NewChannelEventEventArgs(coreEvent));
        }
    }
}
