/*
 * Picks the RTSP media path from the sub-stream's codec and stream type, and fixes the RTSP port
 * at 554.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Protocols.Http;
using System;

internal class FormatPathStream : RtspFrameProvider
{
	
	
	public FormatPathStream(ConnectionParameters conParams, SubStreamParameters subParams) : base (conParams, subParams) 
	{
	}
	
	
	protected override string GetMediaPath()
	{
		// For MPEG4, the main stream uses video0 and any other type uses video1. MJPEG uses one
		// path for every type, and any other format throws NotSupportedException.
		if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
		{
			if (subParams.StreamType != Gardalor.StreamTypes.Main)
			{
				return "/streaming/video1";
			}
			else
			{
				return "/streaming/video0";
			}
		}
		else if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
		{
			return "/streaming/mjpeg";
		}
		else
		{
			throw new NotSupportedException("Неподдерживаемый кодек");
		}
	}
	
	protected override int GetTcpPort()
	{
		return 554;
	}
}
