/*
 * Runs an RTSP session over TCP and uses RtspSessionParser2 as its Session. Each Validate override
 * first requires the base check to pass, then hands the reply to the matching parser method. That
 * fills the stream type, the payload numbers, SPS/PPS and the channel numbers in order.
 * StartReceiving then builds one channel client per active stream from those values and starts the
 * interleaved receive loop on the connection.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using Gardalor.Config;

using MideDor.DevCon.Caldabex.Basic.RTP.Core;

using Basic;
using Basic.Deprecated;
using SendRequest2 = ChannelState;
using RtspInterleavedReader4 = RtspSession2;

public class RtspStreamSource5 : RtspTcpSession3
{
	public RtspStreamSource5 (
		string ip, 
		string videoPath, 
		RtspStreamType streamType,
		string name, 
		int rtspPort, 
		string login, 
		bool isUnicast,
		bool isSetupComplete,
		bool isSecondFlag,
		bool isEnabled,
		bool isThirdFlag,
		bool isReserved) 
		: base(
			ip, 
			videoPath, 
			streamType, 
			name, 
			rtspPort, 
			login, 
			isUnicast)
	{
		// Session is replaced with the parser here, so the casts in StartReceiving that read
		// SpsBytes and PpsBytes find this type.
		Session = new RtspSessionParser2 ();
		Session.IsFirstFlag = false;
		Session.SpareText1 = ip;
		Session.SpareText2 = videoPath;
		Session.IsSetupComplete = isSetupComplete;
		Session.IsEnabled = isEnabled;
		Session.RequestedStreamType = streamType;
		Session.IsSecondFlag = isSecondFlag;
		Session.IsReady = isThirdFlag;
		// This content base is a default; ParseSdp overwrites it when the reply has a Content-Base
		// field.
		Session.ContentBase2 = string.Format ("rtsp://{0}:{1}{2}",Host,rtspPort,RequestPath);
	}

	override protected Boolean ValidateOptionsResponse(String response)
	{
		if (!base.ValidateOptionsResponse (response))
			return false;

		return true;
	}

	override  protected Boolean ValidateDescribeResponse(String response)
	{
		if (!base.ValidateDescribeResponse (response))
			return false;

		// false is passed for isRTPOverTCP, so ParseSdp takes the payload number from the RTP/AVP
		// media line and fails if that line has none.
		return Session.ParseSdp (response, false);
	}

	override  protected Boolean ValidateSetupResponse(String response)
	{
		if (!base.ValidateSetupResponse (response))
			return false;

		return Session.ParseSetupResponse (response, false);
	}


	override  protected Boolean ValidateInterleavedResponse(String response){
		if (!base.ValidateInterleavedResponse (response))
			return false;

		return Session.ParseTransport (response, false);
	}

	//Метод запуска RTP-запросов RTSP протокола
	public override void StartReceiving(Action<byte[], bool> outVideoDataAction, Action<byte[], bool> outAudioDataAction, Action<byte[]> outMetaDataAction, CancellationToken cancelToken)
	{		
		// The video channel bytes come from the setup reply and the audio bytes from the transport
		// reply; Convert.ToByte throws on text that is not numeric or is above 255.
		List<SendRequest2> clients = new List<SendRequest2> ();
		if (Session.StreamType == RtspStreamType.VideoAndAudio || Session.StreamType == RtspStreamType.VideoOnly) 
		{		
			SendRequest2 videoClient = new SendRequest2 (
				Convert.ToByte(Session.SetupInterleavedStart), 
				Convert.ToByte(Session.SetupInterleavedEnd),
				Session.VideoPayloadNumber,
				FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264Rtsp),
				false,						
				outVideoDataAction,
				outMetaDataAction);			
			clients.Add (videoClient);
			// SPS and then PPS go to the video callback, flagged true, before any RTP data is
			// received.
			outVideoDataAction (((RtspSessionParser2)Session).SpsBytes, true);
			outVideoDataAction (((RtspSessionParser2)Session).PpsBytes, true);

		}

		if (Session.StreamType == RtspStreamType.VideoAndAudio || Session.StreamType == RtspStreamType.AudioOnly) 
		{	
			SendRequest2 audioClient = new SendRequest2 (
				Convert.ToByte(Session.TransportInterleavedStart), 
				Convert.ToByte(Session.TransportInterleavedEnd),
				Session.AudioPayloadNumber,
				null,						
				false,						
				outAudioDataAction,
				outMetaDataAction);
			clients.Add (audioClient);				
		}					



		if (clients.Count > 0) {
			// The connection's stream fills both stream arguments, and the reader gets the client
			// list and the session.
			RtspInterleavedReader4 multiTcpRtp = new RtspInterleavedReader4 (Connection.GetStream(),Connection.GetStream(),clients,Session);
			multiTcpRtp.ReceiveLoop (cancelToken);
		} else {
			// With no clients, for example when StreamType was never set to a video or audio type,
			// it throws instead of receiving.
			throw new ApplicationException("Не удалось запустить прием данных по RTSP");
		}
	}
}//end class
