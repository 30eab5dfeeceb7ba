/*
 * Feeds incoming bytes to a ConnectionEventKind receiver and passes each MJPEG frame it reports
 * through two base-class calls. Connect here opens nothing: it resets stream and channel
 * identifiers and counters and returns true, and derived classes call it before building their own
 * client.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames;
using Gardalor.Config;
using MideDor.DevCon.J2000.Basic.RTP.Core;
using Basic;
using Basic.Utils.Network;
using Basic.Deprecated;
using Newtonsoft.Json;

namespace MideDor.DevCon 
{
    public abstract class FrameStreamBase : FrameProviderBase2 
    {

        protected ConnectionEventKind Receiver;

        public FrameStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams) 
        {
            Receiver = new ConnectionEventKind(ReferencedBytes);
            Receiver._LQC1LYmtC26BX75kgTRG4QaE1Xs 
                = new ConnectionEventKind._V6yuByivR6FAgtdzhl4dITdC7Re(OnMjpegFrameReceived);            
        }

        protected override bool Connect() 
        {           
            // New Guids and zeroed counters give each connection a fresh identity instead of
            // continuing an earlier session's numbering.
            StreamId = Guid.NewGuid();
            FrameIndex = 0;
            ChannelId = Guid.NewGuid();
            ChannelSequence = 0;
            return true; 
        }

        protected void OnMjpegFrameReceived(RawMJPEGFrame obj) 
        {
            FrameProviderBase2._joqA0EV3BA2IctdtcOF4qUTF5TaA(obj);
            _85uLHNyqMPn5N9FXccbjGDPx7kH(obj);
        }
    }
}
