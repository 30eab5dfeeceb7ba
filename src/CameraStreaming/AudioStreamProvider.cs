/*
 * Pushes raw sound frames to a camera through a hand-built HTTP POST. OpenStream first asks the
 * camera, with a separate GET, to open audio channel 0 with G711A encoding. It then opens a raw
 * TCP connection, writes the POST request line and headers itself, and keeps the connection's
 * stream, so WriteSoundFrame can append each frame's bytes as the request body. ClearSources
 * closes that stream, releases the connection and sends a GET asking the camera to close the
 * channel.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;


using StreamHelpers;

using DeviceEvents;

using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Camera;
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
	public class AudioStreamProvider : AudioOutputStreamBase
	{
		private RawTcpConnection rawConnection;
		private Stream audioStream;

		public AudioStreamProvider(ConnectionParameters a, SubStreamParameters b) : base(a, b)
		{
		}

		protected override bool OpenStream(CancellationToken a)
		{
			// Called before both requests, so any default it applies is already in place when
			// StartAudioSend reads Port for Connect.
			base.SetDefaultPort(80);
			// Sending starts only after the open request answers 200 OK; any other status makes
			// OpenStream return false before a raw connection is made.
			if (!OpenAudioChannel())
			{
				return false;
			}
			if (!StartAudioSend())
			{
				return false;
			}
			return true;
		}

		protected override void ClearSources()
		{
			// Either field can still be null if OpenStream returned early, hence the checks; the
			// close request is sent in every case.
			if (audioStream != null)
			{
				audioStream.Close();
			}
			if (rawConnection != null)
			{
				rawConnection.Release();
			}
			CloseAudioChannel();
		}

		protected override void WriteSoundFrame(RawSoundFrame a)
		{
			// No framing is added: the frame's bytes go straight into the open POST body, so
			// OpenStream must have succeeded first.
			audioStream.Write(a.UndecodedRefData.GetBuffer(), a.UndecodedRefData.GetOffset(), a.UndecodedRefData.GetLength());
		}

		private bool OpenAudioChannel()
		{
			CameraHttpRequest request = connectionFactory.CreateRequest("/cgi-bin/media.cgi?submenu=Audio&action=Open&Channel=0&EncodingType=G711A");
			request.SetMethod("GET");
			CameraHttpResponse response = request.GetResponse();
			request.Release();
			return response.GetStatusCode() == System.Net.HttpStatusCode.OK;
		}

		private bool CloseAudioChannel()
		{
			CameraHttpRequest request = connectionFactory.CreateRequest("/cgi-bin/media.cgi?submenu=Audio&action=Close&Channel=0");
			request.SetMethod("GET");
			CameraHttpResponse response = request.GetResponse();
			request.Release();
			return response.GetStatusCode() == System.Net.HttpStatusCode.OK;
		}

		private bool StartAudioSend()
		{
			string arg = "Basic " + Base64Helper.EncodeCredentials(Credentials);
			// The request line and headers end with a blank line, so everything written to the
			// stream afterwards is the body; credentials go in a Basic Authorization header.
			string s = string.Format("POST /cgi-bin/media.cgi?submenu=Audio&action=Send&Channel=0 HTTP/1.1\r\nAuthorization: {0}\r\nContent-Type: Audio/G711A\r\nContent-length: 9999999\r\nConnection: Keep-Alive\r\n\r\n", arg);
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			this.rawConnection = connectionFactory.CreateRawConnection();
			// For a push-device channel, the channel id is passed to Connect in place of the host
			// name.
			string b = (GetChannel().PushDeviceChannel ? GetChannel().Id.ToString() : Host);
			rawConnection.Connect(b, Port);
			audioStream = rawConnection.GetStream();
			audioStream.Write(bytes, 0, bytes.Length);
			return true;
		}
	}
}
