/*
 * Streams JPEG frames from a camera's HTTP faststream endpoint and can push resolution,
 * compression and frame-rate settings to the camera over CGI. SetCameraSettings sends a separate
 * set request for each setting that the substream parameters don't leave to the camera.
 * GetStreamPath builds the stream URL from the same resolution and frame-rate choices.
 * ProcessPacket passes only multipart parts whose boundary mentions image on to the JPEG frame
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Basic.Data;
using Basic.Exceptions;

using Basic.Protocols.Http;
using Gardalor;
using Gardalor.Debug;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;

public class MxPegCameraProvider : ArchivePlaybackStreamBase
{
	public MxPegCameraProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		HttpParser.SetParserMode(HttpParserMode.IgnoreHeaderForce);

	}

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		if (!subParams.IsUsingCamResolutionSetting)
		{
			string resCamString = ResolutionFormatter.ToCameraString(subParams.VideoResolution);

			string request = "/control/control?set&section=general&size=" + resCamString;

			Logger.Trace("Changing the camera settings: permission." + Environment.NewLine
				+ "Request: " + request);

			string response = CgiCommandExecutor3.ExecuteCgiCommand(conParams, request);

			Logger.Trace("Changing the camera settings: permission." + Environment.NewLine
				+ "Answer: " + response);
		}

		if (!subParams.IsUsingCamCompressionSetting)
		{
			int reduced_mode = 0;
			// Levels from the range minimum up to 3 give reduced_mode -1, levels 4 to 6 give 0,
			// and levels 7 up to the range maximum give 1. A level outside the range keeps the
			// default 0. For example, level 5 sends reduced_mode=0 and level 8 sends 1.
			if (4 > subParams.CompressionLevel && subParams.CompressionLevel >= subParams.CompressionRange.MinValue)
			{
				reduced_mode = -1;
			}
			else if(7 > subParams.CompressionLevel && subParams.CompressionLevel >= 4)
			{
				reduced_mode = 0;
			}
			else if (subParams.CompressionRange.MaxValue >= subParams.CompressionLevel && subParams.CompressionLevel >= 7)
			{
				reduced_mode = 1;
			}
			string request = string.Format("/control/control?set&section=general&reduced_mode={0}",
				reduced_mode);

			Logger.Trace("Changing the settings on the camera: compression." + Environment.NewLine
				+ "Request: " + request);

			string response = CgiCommandExecutor3.ExecuteCgiCommand(conParams, request);

			Logger.Trace("Changing the settings on the camera: compression." + Environment.NewLine
				+ "Answer: " + response);
		}

		if (!subParams.IsUsingCamFrameRateSetting)
		{
			// Two zeros are appended to the rate, so a LiveFrameRate of 15 sends
			// framerate100=1500.
			string request = string.Format("/control/control?set&section=general&framerate100={0}00",
				subParams.LiveFrameRate);


			Logger.Trace("Changing the settings on the camera: FPS." + Environment.NewLine
				+ "Request: " + request);

			string response = CgiCommandExecutor3.ExecuteCgiCommand(conParams, request);

			Logger.Trace("Changing the settings on the camera: FPS." + Environment.NewLine
				+ "Answer: " + response);
		}
	}

	protected override string GetStreamPath()
	{
		string fpsString = GetFpsString();
		string request =
			"/control/faststream.jpg?stream=full&needlength" + fpsString;

		if (subParams.StreamType == StreamTypes.Preview)
		{
			request += "&preview";
		}

		// Resolution goes into the URL only when the camera's own setting is not used, matching
		// the CGI request in SetCameraSettings.
		if (!subParams.IsUsingCamResolutionSetting)
		{
			string resCamString = ResolutionFormatter.ToCameraString(subParams.VideoResolution);

			request += "&size=" + resCamString;
		}

		return request;
	}

	protected override void ProcessPacket(ByteDataChunk chunk, string boundary,
	                                      Dictionary<string, string> headers)
	{
		// Parts whose boundary lacks the word image are ignored without any error.
		if (boundary.Contains("image"))
		{
			FrameDispatcher.ProcessJpegFrame(chunk, true, FrameStreamBuffer);
		}
	}

	private string GetFpsString()
	{
		// When the camera keeps its own frame rate, fps=0 is requested instead of a number.
		if (!subParams.IsUsingCamFrameRateSetting)
		{
			return string.Format("&fps={0}", subParams.LiveFrameRate);
		}
		else
		{
			return "&fps=0";
		}
	}
}
