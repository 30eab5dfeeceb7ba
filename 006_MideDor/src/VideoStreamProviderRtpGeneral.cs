/*
 * Owns the RtpSender and routes every raw MPEG4 frame it produces both to the static
 * FrameProviderBase2._OnStreamReceived and to the inherited handler. Each new track resets the
 * sender, takes fresh IDs and zeroes the counters.
 */
using System;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Поддержка потоков видео с DVR через RTP
/// </summary>
public abstract class VideoStreamProviderRtpGeneral : FrameProviderBase2
{
    #region |  Fields  |

    protected RtpSender sender = new RtpSender();
    #endregion |  Fields  |


    #region |  Construction  |
    public VideoStreamProviderRtpGeneral(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        sender.OnRawMediaFrameReceived = new RtpSender.FrameHandler(_OnRawMediaFrameReceived);
    }
    #endregion |  Construction  |


    #region |  Provider | 
    protected override bool On_AfterTCPtrackReceived()
    {
        // Resetting the sender first keeps cached data from the previous track out of the new
        // StreamId.
        this.sender.ReinitBeforeCaching();

        this.StreamId = Guid.NewGuid();

        this.FrameIndex = 0;

        this.ChannelId = Guid.NewGuid();

        this.ChannelSequence = 0;

        return true;
    }

    protected void _OnRawMediaFrameReceived(RawMPEG4Frame rawFrame)
    {
        FrameProviderBase2._OnStreamReceived(rawFrame);
        base._OnRawMediaFrameReceived(rawFrame);
    }
    #endregion |  Provider &|
}
