/*
 * Attaches a caller's frame queue to a server real-time camera channel for the lifetime of the
 * object and detaches it on Dispose. The constructor picks the video substream from the stream
 * type. When sound is on, it also attaches an audio stream to the same queue. Dispose repeats the
 * same choices to detach them. Each attachment is registered under its own Guid, so the two can be
 * removed separately.
 */
using System;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.Localization;
using CommonTools.DataQueue;

/// <summary>
/// Класс, подключающий очередь кадров к каналу камеры и отключающий её при освобождении.
/// </summary>
public class ArchiveFramesProvider : IDisposable, IFrameSink
{
    private readonly Guid guid;
    private readonly Guid audioGuid;
    /// <summary>
    /// Set to null only after both detaches succeed; a null value makes any later Dispose call
    /// return at once.
    /// </summary>
    private Gardalor.RealTimeFrameProviding.RealTimeCameraChannel channel;

    private readonly FramesProviderParams framesProviderParams;
    public ChannelParamsBase GetParams()
    {
        return framesProviderParams;
    }

    public ArchiveFramesProvider(FramesProviderParams framesProviderParams, IQueueWriter<FrameRef> queue)
    {
        guid = Guid.NewGuid();
        audioGuid = Guid.NewGuid();

        if (framesProviderParams == null)
        {
            throw new ArgumentNullException("framesProviderParams");
        }
        if (queue == null)
        {
            throw new ArgumentNullException("queue");
        }

        this.framesProviderParams = framesProviderParams;
        channel = ServerContext.GetServerRealTimeCameraChannel(framesProviderParams.ChannelId);
        // MainStream maps to SubStreamA and any other stream type maps to SubStreamB; Dispose uses
        // the same mapping, otherwise the detach would not find the attached queue.
        channel.AttachFrameQueue(framesProviderParams.StreamType == StreamTypes.MainStream ? ChannelStreamTypes.SubStreamA : ChannelStreamTypes.SubStreamB,
                                    guid,
                                    queue);
        if (framesProviderParams.IsSoundOn)
        {
            channel.AttachFrameQueue(framesProviderParams.StreamType == StreamTypes.MainStream ? ChannelStreamTypes.SoundMainStream : ChannelStreamTypes.SoundAltStream,
                                        audioGuid,
                                        queue);
        }
    }

    public void Dispose()
    {
        if (channel == null)
        {
            return;
        }

        try
        {
            channel.DetachFrameQueue(framesProviderParams.StreamType == StreamTypes.MainStream ? ChannelStreamTypes.SubStreamA : ChannelStreamTypes.SubStreamB, 
                                        guid);
            if (framesProviderParams.IsSoundOn)
            {
                channel.DetachFrameQueue(framesProviderParams.StreamType == StreamTypes.MainStream ? ChannelStreamTypes.SoundMainStream : ChannelStreamTypes.SoundAltStream, 
                                            audioGuid);
            }
            channel = null;
        }
        catch (Exception e)
        {
            // On failure channel keeps its value, so a later Dispose call tries both detaches
            // again.
            LoggerFactory.LogException(e, "ArchiveFramesProvider->Dispose");
        }
    }
}
