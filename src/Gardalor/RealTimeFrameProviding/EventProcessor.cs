using Gardalor.Action_;
using Gardalor.Archiving;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// An event processor a plug-in brings (IPluginHost.RegisterEventProcessor), known by its type's GUID: a source of
    /// a channel's events outside the video (an access-control system, a till, ...). The server makes one for each
    /// channel it is attached to (SecChannel.AttachedEventProcessors) and starts it with its settings for the channel;
    /// what it raises (GenerateEvent) becomes the channel's event. It is stopped (Dispose) when it is detached or the
    /// channel ends.
    /// </summary>
    public abstract class EventProcessor
    {
        /// <summary>Raises an event on the channel (set by the channel before Initialize).</summary>
        public GenerateEventDelegate GenerateEvent;

        /// <summary>Starts the processor with its settings (processors written for ApplySettings take them there, with
        /// no archive reader: no built processor reads it).</summary>
        public virtual void Initialize(PluginSettings settings)
        {
            ApplySettings(null, settings);
        }

        public virtual void ApplySettings(IArchiveEventsReader reader, PluginSettings settings)
        {
            ApplySettings(settings);
        }

        public virtual void ApplySettings(PluginSettings settings)
        {
            Start(settings);
        }

        public virtual void Start(PluginSettings settings)
        {
            InitializeAsync(settings);
        }

        public virtual void InitializeAsync(PluginSettings settings)
        {
        }

        /// <summary>The client's settings editor of the processor; the settings are kept as they are by default.</summary>
        public virtual PluginSettings EditSettings(PluginSettings settings)
        {
            return ShowSettings(settings);
        }

        public virtual PluginSettings ShowSettings(PluginSettings settings)
        {
            return settings;
        }

        /// <summary>Stops the processor: it raises nothing after it.</summary>
        public virtual void Dispose()
        {
            ReleaseResources();
        }

        public virtual void ReleaseResources()
        {
            Shutdown();
        }

        public virtual void Shutdown()
        {
            Stop();
        }

        public virtual void Stop()
        {
        }

        /// <summary>The channel's own events, handed to the processor (two-factor verification pairs them with its own).</summary>
        public event System.Action<RawEvent> OnChannelEventReceived;

        public void ReceiveChannelEvent(RawEvent channelEvent)
        {
            OnChannelEventReceived?.Invoke(channelEvent);
        }
    }
}
