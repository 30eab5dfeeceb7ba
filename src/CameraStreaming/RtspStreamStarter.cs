/*
 * Starts receiving RTP data on an RTSP connection. StartReceiving builds a video track config, an
 * audio track config or both, depending on the stream type held in cl6GQUC9krl. Before the session
 * exists, it passes the SPS and PPS bytes to the video callback. It then creates an RtspSession
 * over the stream from jD2GQ6RHeCy with those tracks and calls E88GqjNVSZG on it.
 */
using System;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.QueueMonitoring;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using System.Collections.Generic;

namespace CameraStreaming
{
    public class RtspStreamStarter : RtspStreamerBase
    {
        public RtspStreamStarter(string address, string mediaPath, RtspStreamType streamType, string login, int port, string password, bool firstOption, bool secondOption) : base(address, mediaPath, streamType, login, port, password, firstOption, secondOption)
        {
        }

        public void StartReceiving(System.Action<byte[], bool> onVideoData, System.Action<byte[], bool> onAudioData, System.Action<byte[]> onData, bool option)
        {
            var list = new List<RtspTrackConfig>();
            if (cl6GQUC9krl.gkhGkBYdbXk == RtspStreamType.VideoAndAudio || cl6GQUC9krl.gkhGkBYdbXk == RtspStreamType.VideoOnly)
            {
                // The video track format is fixed to H264 here.
                RtspTrackConfig item = new RtspTrackConfig(Convert.ToByte(cl6GQUC9krl.uTXGkWi2Q7T), Convert.ToByte(cl6GQUC9krl.x4SGkOlN894), cl6GQUC9krl.OCvGkfIU8pf, StreamHelpers.VideoFormatHelper.wTylrg8U4d8(VideoStreamFormats.H264), false, onVideoData);
                list.Add(item);
                // SPS then PPS go to onVideoData with true, in that order, before the session is
                // created.
                onVideoData(((object)cl6GQUC9krl as SdpMediaParser).SpsBytes, true);
                onVideoData(((object)cl6GQUC9krl as SdpMediaParser).PpsBytes, true);
            }

            if (cl6GQUC9krl.gkhGkBYdbXk == RtspStreamType.VideoAndAudio || cl6GQUC9krl.gkhGkBYdbXk == RtspStreamType.AudioOnly)
            {
                // The audio track passes null where the video track passes a format.
                RtspTrackConfig item2 = new RtspTrackConfig(Convert.ToByte(cl6GQUC9krl.cajGk5cDGgu), Convert.ToByte(cl6GQUC9krl.jGkGkAS26VW), cl6GQUC9krl.i11GkZnPhVS, null, false, onAudioData);
                list.Add(item2);
            }

            // A stream type that is neither video nor audio leaves the list empty and throws
            // ApplicationException.
            if (list.Count > 0)
            {
                var session = new RtspSession(jD2GQ6RHeCy.GetStream(), list, onData, option);
                session.E88GqjNVSZG();
            }
            else
            {
                throw new System.ApplicationException("Failed to start receiving data on RTSP");
            }
        }
    }
}
