/*
 * Abstract RTSP client session. Subclasses supply the transport through SendCommand,
 * ReceiveResponse and IsReady, and build and parse each request, while this class runs the
 * handshake order: DESCRIBE, SETUP video and/or audio, then PLAY, plus a separate teardown,
 * logging each request and answer. Static helpers write an ASCII request to a NetworkStream and
 * read a reply until the stream goes quiet or, for PLAY, until a delimiter appears. GetStreamType
 * reads streamState, which this class never assigns, so a subclass must provide it before
 * RunHandshake reaches the stream type check after DESCRIBE.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.Logging;
using Gardalor.RealTimeFrameProviding;
using MideDor.MimeNo.MeritLilin.Models.DALTENIA.Basic.RTP.Core;
using MideDor.MimeNo.MicroDigital.Video;
using MideDor.MimeNo.Models.DALTENIA8.Basic.Helpers;
using StreamHelpers;

using Microsoft.CSharp;

namespace CameraStreaming     {
	public abstract class RtspSessionBase5
	{
		protected int retryCount = 1;
		/// <summary>
		/// timeoutMs is the wait passed to ReceiveResponse by every handshake and teardown step.
		/// </summary>
		protected int timeoutMs = 200;
		/// <summary>
		/// CR LF CR LF is the blank line that ends an RTSP header block.
		/// </summary>
		protected byte[] headerTerminator = {13, 10, 13, 10};
		protected string userName;
		protected int port;
		protected string password;
		protected bool useVideo;
		protected bool useAudio;
		protected string controlUrl;
		protected string mediaUrl;
		protected RtspSessionState2 streamState;

		public RtspSessionBase5(string controlUrl, string mediaUrl, RtspStreamType streamType, string userName, int port,
			string password, bool useVideo, bool useAudio)
		{
			this.controlUrl = controlUrl;
			this.mediaUrl = mediaUrl;
			this.userName = userName;
			this.port = port;
			this.password = password;
			this.useVideo = useVideo;
			this.useAudio = useAudio;
		}

		public abstract void ReceiveFrames(Action<byte[], bool> aePGqU, Action<byte[], bool> doXGqj,
			CancellationToken cancelToken);

		protected abstract bool SendCommand(string protocol, RtspCommandType rtspCommandType);
		protected abstract string ReceiveResponse(int readWaitingTime, RtspCommandType rtspCommandType);
		protected abstract bool IsReady();

		protected abstract string BuildDescribeRequest();

		protected abstract bool ParseDescribeResponse(string response);

		protected abstract string BuildSetupVideoRequest();

		protected abstract bool ParseSetupVideoResponse(string response);

		protected abstract string BuildSetupAudioRequest();

		protected abstract bool ParseSetupAudioResponse(string response);

		protected abstract string BuildPlayRequest();

		protected abstract bool ParsePlayResponse(string response);

		protected abstract string BuildTeardownRequest();

		protected abstract bool ParseTeardownResponse(string response);

		/// <summary>
		/// Returns false for a null stream or an empty command, and logs write errors instead of
		/// throwing, so callers only ever see a bool.
		/// </summary>
		public static bool SendRtspRequest(NetworkStream networkStream, string command, RtspCommandType type)
		{
			try
			{
				if (networkStream == null || string.IsNullOrEmpty(command))
				{
					return false;
				}

				// Under Encoding.ASCII, any non-ASCII character in the request is sent as '?'.
				var data = Encoding.ASCII.GetBytes(command);
				networkStream.Write(data, 0, data.Length);
				return true;
			}
			catch (Exception ex)
			{
				Logger.nm7lgTbBnOJ(ex, "Error When sending data to the RTSP: \n protocol" + command);
				return false;
			}
		}

		public static string ReadRtspResponse(NetworkStream networkStream, byte[] delimiter, int queryCheckDelay,
			RtspCommandType currentCommandType)
		{
			try
			{
				// A null stream or a Teardown command returns null at once, without reading
				// anything.
				if (networkStream == null || currentCommandType == RtspCommandType.Teardown)
				{
					return null;
				}

				// The buffer starts at 102400 bytes and doubles whenever there is no longer room
				// for one more full read, so each Read call fits in the buffer.
				var responseData = new byte[102400];
				// PLAY reads one byte per call, so reading stops right at the delimiter without
				// consuming the data that follows it. Other commands read up to 5120 bytes per
				// call.
				var countSizeInOneDataPack = 1;

				if (currentCommandType != RtspCommandType.Play)
				{
					countSizeInOneDataPack = 5120;
				}

				int count;
				var responseCount = 0;
				while ((count = networkStream.Read(responseData, responseCount, countSizeInOneDataPack)) > 0)
				{
					responseCount += count;
					// Example with 5120-byte reads: after 98000 bytes, 98000 + 5120 exceeds
					// 102400, so the buffer grows to 204800.
					while (responseCount + countSizeInOneDataPack > responseData.Length)
					{
						Array.Resize(ref responseData, responseData.Length * 2);
					}

					if (currentCommandType == RtspCommandType.Play)
					{
						// For PLAY, reading stops once the delimiter is found at a position
						// greater than 0.
						if (ByteSearch.bKCPS58frfV(responseData, delimiter, 0, responseCount) > 0)
						{
							break;
						}
					}

					// When no data is waiting, the method waits queryCheckDelay once and stops if
					// still nothing has arrived; this quiet period ends the response for non-PLAY
					// commands.
					if (!networkStream.DataAvailable)
					{
						ThreadHelper.LaXP4NGnd0Y(queryCheckDelay);
						if (!networkStream.DataAvailable)
						{
							break;
						}
					}
				}

				// Any exception while reading discards the bytes gathered so far and returns null.
				return Encoding.ASCII.GetString(responseData, 0, responseCount);
			}
			catch (Exception ex)
			{
				Logger.nm7lgTbBnOJ(ex,
					"Error reading data from the Camera via the RTSP protocol when establishing a connection.");
				return null;
			}
		}

		[SpecialName]
		public bool HasAddress()
		{
			// Returns true when at least one of controlUrl and mediaUrl is non-empty.
			if (string.IsNullOrEmpty(controlUrl) && string.IsNullOrEmpty(mediaUrl))
			{
				return false;
			}

			return true;
		}

		[SpecialName]
		public RtspSessionState2 GetStreamState()
		{
			return streamState;
		}

		[SpecialName]
		public RtspStreamType GetStreamType()
		{
			return streamState.xvrkgUdJEMH;
		}

		[SpecialName]
		public void SetStreamType(RtspStreamType value)
		{
			streamState.xvrkgUdJEMH = value;
		}

		/// <summary>
		/// Stops at the first failing step and returns false, and a stream type of None after
		/// DESCRIBE also fails. VideoAndAudio runs both SETUP steps, video first, while VideoOnly
		/// and AudioOnly run one each.
		/// </summary>
		public virtual bool RunHandshake()
		{
			if (!IsReady())
			{
				return false;
			}

			if (!SendDescribe())
			{
				return false;
			}

			if (GetStreamType() == RtspStreamType.None)
			{
				return false;
			}

			if (GetStreamType() == RtspStreamType.VideoAndAudio || GetStreamType() == RtspStreamType.VideoOnly)
			{
				if (!SendSetupVideo())
				{
					return false;
				}
			}

			if (GetStreamType() == RtspStreamType.VideoAndAudio || GetStreamType() == RtspStreamType.AudioOnly)
			{
				if (!SendSetupAudio())
				{
					return false;
				}
			}

			if (!SendPlay())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Exceptions from building or parsing the teardown are logged with an empty message and
		/// turned into false.
		/// </summary>
		public virtual bool Teardown()
		{
			try
			{
				return SendTeardown();
			}
			catch (Exception ex)
			{
				Logger.nm7lgTbBnOJ(ex, "");
				return false;
			}
		}

		/// <summary>
		/// Each Send method follows the same order: build the request, log it, send and receive
		/// with timeoutMs, log the answer, then parse. A false from any stage fails that step.
		/// </summary>
		protected bool SendDescribe()
		{
			var describe = BuildDescribeRequest();
			Logger.dAelgGgQurS("It begins the dispatch of Describe." + Environment.NewLine + "Request: " + describe);

			string responseCmd;

			if (!TrySendAndReceive(describe, out responseCmd, timeoutMs, RtspCommandType.Describe))
			{
				return false;
			}

			Logger.dAelgGgQurS("Accepted the answer to the Describe request." + Environment.NewLine + "Answer: " + responseCmd);

			if (!ParseDescribeResponse(responseCmd))
			{
				return false;
			}

			return true;
		}

		protected bool SendSetupVideo()
		{
			var setupVideo = BuildSetupVideoRequest();
			Logger.dAelgGgQurS("The send of Setup Video begins." + Environment.NewLine + "Request: " + setupVideo);

			string responseVideo;

			if (!TrySendAndReceive(setupVideo, out responseVideo, timeoutMs, RtspCommandType.SetupVideo))
			{
				return false;
			}

			Logger.dAelgGgQurS("Accepted the answer to the SETUP Video request." + Environment.NewLine + "Answer: " + responseVideo);

			if (!ParseSetupVideoResponse(responseVideo))
			{
				return false;
			}

			return true;
		}

		protected bool SendSetupAudio()
		{
			var setupAudio = BuildSetupAudioRequest();
			Logger.dAelgGgQurS("The send of Setup Audio begins." + Environment.NewLine + "Request: " + setupAudio);

			string responseAudio;

			if (!TrySendAndReceive(setupAudio, out responseAudio, timeoutMs, RtspCommandType.SetupAudio))
			{
				return false;
			}

			Logger.dAelgGgQurS("Accepted the answer to the SETUP AUDIO request." + Environment.NewLine + "Answer: " + responseAudio);

			if (!ParseSetupAudioResponse(responseAudio))
			{
				return false;
			}

			return true;
		}

		protected bool SendPlay()
		{
			var play = BuildPlayRequest();
			Logger.dAelgGgQurS("Becoming PLAY starts." + Environment.NewLine + "Request: " + play);

			string responsePlay;

			if (!TrySendAndReceive(play, out responsePlay, timeoutMs, RtspCommandType.Play))
			{
				return false;
			}

			Logger.dAelgGgQurS("Accepted the answer to the Play request." + Environment.NewLine + "Answer: " + responsePlay);

			if (!ParsePlayResponse(responsePlay))
			{
				return false;
			}

			return true;
		}

		protected bool SendTeardown()
		{
			var teardown = BuildTeardownRequest();
			Logger.dAelgGgQurS("Tearing Teardown begins." + Environment.NewLine + "Request: " + teardown);

			string responseTeardown;
			if (!TrySendAndReceive(teardown, out responseTeardown, timeoutMs, RtspCommandType.Teardown))
			{
				return false;
			}

			Logger.dAelgGgQurS("Accepted the answer to the Teardown request." + Environment.NewLine + "Answer: " + responseTeardown);

			if (!ParseTeardownResponse(responseTeardown))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// response is set to empty first, so the out value is defined on every path. It stays
		/// empty after a failed send or an exception, and becomes null after a null receive.
		/// </summary>
		protected bool TrySendAndReceive(string command, out string response, int readWaitingTime, RtspCommandType type)
		{
			response = string.Empty;

			try
			{
				if (!SendCommand(command, type))
				{
					Logger.dAelgGgQurS("Failure when sending a message " + type + " Cameras according to the RTSP protocol.");
					return false;
				}

				// Only null from ReceiveResponse counts as a failure, and an empty string is
				// passed on to the parser.
				if ((response = ReceiveResponse(readWaitingTime, type)) == null)
				{
					Logger.dAelgGgQurS("Failure when receiving a message " + type + " From the camera via the RTSP protocol.");
					return false;
				}
			}
			catch (Exception ex)
			{
				Logger.nm7lgTbBnOJ(ex, "Error with network interaction with the camera via the RTSP protocol.");
				return false;
			}

			return true;
		}
	}
}
