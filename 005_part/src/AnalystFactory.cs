using System;
using System.Collections.Generic;
using Gardalor;
using Mallenom.Imaging;
using PlateRecognition.Common.Settings.LannoNia;

/// <summary>
/// The engine's channels of all the plate analysts of this server, one for each analysed channel (by its id); the
/// plates any of them recognizes are raised on the one event. Its member names are those its callers use.
/// </summary>
internal class AnalystFactory
{
    public static readonly AnalystFactory Instance = new AnalystFactory();

    private readonly Dictionary<Guid, Recar2.VideoChannel> _channels = new Dictionary<Guid, Recar2.VideoChannel>();

    public event EventHandler<Recar2.NumberRecognizedEventArgs> NumberRecognized;

    /// <summary>The engine's channel for an analysed channel (a new one, replacing any it had).</summary>
    public Recar2.VideoChannel CreateChannel(LannoNiaChannelSettings channelSettings, LannoNiaGeneralSettings generalSettings, string name, Guid channelId)
    {
        var channel = new Recar2.VideoChannel(name, new FrameVideoSource());
        channel.NumberRecognized += OnNumberRecognized;
        lock (_channels)
        {
            ReleaseChannel(channelId);
            _channels[channelId] = channel;
        }
        return channel;
    }

    /// <summary>Releases the engine's channel of an analysed channel.</summary>
    public void ReleaseChannel(Guid channelId)
    {
        lock (_channels)
        {
            Recar2.VideoChannel channel;
            if (_channels.TryGetValue(channelId, out channel))
            {
                channel.NumberRecognized -= OnNumberRecognized;
                _channels.Remove(channelId);
            }
        }
    }

    /// <summary>The engine's state: the names of the channels it serves.</summary>
    public object GetEngineState()
    {
        lock (_channels)
        {
            var names = new List<string>();
            foreach (var channel in _channels.Values)
                names.Add(channel.Name);
            return names;
        }
    }

    private void OnNumberRecognized(object sender, Recar2.NumberRecognizedEventArgs e)
    {
        var handler = NumberRecognized;
        if (handler != null)
            handler(this, e);
    }
}

/// <summary>An engine channel's frames: the server's decoded pictures handed on as the engine's matrices.</summary>
internal class FrameVideoSource : Recar2.VideoSource
{
    public void PushImage(ImageData frame)
    {
        PushFrame(new Matrix(frame.Width, frame.Height, frame.Stride, frame.Data), frame.Timestamp);
    }
}
