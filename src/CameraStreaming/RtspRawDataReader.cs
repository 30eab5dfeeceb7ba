/*
 * RecorderStreamBase pulls a fwstream.cgi stream from a recorder and splits each chunk with a
 * PacketParser. Motion data and alarm-in data go to optional processors, packets of
 * streamPacketType go to frameCallback, and G.711 audio goes to the audio sink when sound is on.
 * H264StreamSource sets H.264 as that type and sends the payload on through VQmltJdrW7U. The
 * stream path comes from probing a system info page for the model name, which decides ServerId and
 * PortId. OpenStream creates the processors before the base opens the stream, so they exist by the
 * time chunks arrive.
 */
using System.Net.Sockets;
using System;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;
using MideDor.MimeNo.MicroDigital.Video;
using MideDor.MimeNo.SonyModels.Models.SNH;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Device.CameraService;

using Microsoft.CSharp;
using StreamHelpers;

namespace CameraStreaming     {
	public class H264StreamSource :  RecorderStreamBase
	{
		public H264StreamSource(ConnectionParameters p, SubStreamParameters ssp) :
			base(p, ssp)
		{
			streamPacketType = JesType.H264;
			// frameCallback is set in the constructor because EgJAOkijUNi calls it directly for
			// every packet of streamPacketType.
			frameCallback = OnVideoData;
		}

		private void OnVideoData(byte[] buff, int offset, int count)
		{
			xUmlYmL58hO.VQmltJdrW7U(buff, offset, count, true, WcmlYfdrNG9);
		}
	}

	public abstract class RecorderStreamBase : QnGgb5lYGmbqAmG5MbZF
	{
		protected JesType streamPacketType;
		private MotionDetectionService motionDetectionService;
		private IoAlarmProcessor ioAlarmProcessor;
		private readonly PacketParser packetParser = new PacketParser();
		private readonly FhgV2MlCvFvQuX6tjVyA audioConverter = new f0QJcLlCG7XGatTwupi8();
		private readonly CgiWebClient httpSession = new CgiWebClient(false);
		protected System.Action<byte[], int, int> frameCallback;

		protected RecorderStreamBase(ConnectionParameters p, SubStreamParameters sp) :
			base(p, sp)
		{
		}

		protected override string yTcAWX2T41A()
		{
			string index_multiPage;
			var isMDR_i00xx = false;
			var isMDR_iVS0x = false;
			var serverId = 0;
			var portId = 0;
			// The AppKey value is a random number drawn between the bounds 100000 and 100000000,
			// so it differs on each path build.
			var fwKey = RandomHelper.VQRP7uRxDpK(100000, 100000000);

			// Any stream type other than Online or Mobile keeps PortId 0.
			switch (DWnlS47bHO1.StreamType)
			{
				case Gardalor.StreamTypes.Online:
					portId = 0;
					break;
				case Gardalor.StreamTypes.Mobile:
					portId = 1;
					break;
			}

			var numPort = DeviceSettings.ChannelNum;

			// ChannelNum becomes a zero-based index. 3 becomes 2, while both 1 and 0 become 0.
			if (numPort > 0)
			{
				numPort--;
			}

			// If the sysinfo page fails, /index_multi.asp is tried instead, and an error on that
			// request is not caught here.
			try
			{
				var request = WebRequestFactory.lGBPIp8wQsp(new RequestSettings(G7RlIDkevo7(), "/admin/sysinfo.asp"));
				index_multiPage = httpSession.DownloadString(request, null, null, null);
			}
			catch (Exception ex)
			{
				Logger.DZGlgf7XPJM(ex, "Could not get the page /admin/sysinfo.asp");
				var request = WebRequestFactory.lGBPIp8wQsp(new RequestSettings(G7RlIDkevo7(), "/index_multi.asp"));
				index_multiPage = httpSession.DownloadString(request, null, null, null);
			}

			if (!string.IsNullOrEmpty(index_multiPage))
			{
				// The first pattern needs MDR-i followed by four digits, such as MDR-i0016. The
				// second pattern takes two word characters and then two digits, such as MDR-iVS04.
				// Because \w also matches digits, the second pattern runs only when the first
				// fails.
				isMDR_i00xx = !string.IsNullOrEmpty(Regex.Match(index_multiPage, "SYS_MODEL\\s*=\\s*\"\\s*(?<modelName>MDR\\s*-\\s*i\\d{4})\\s*\"").Groups["modelName"].Value);
				if (!isMDR_i00xx)
				{
					isMDR_iVS0x = !string.IsNullOrEmpty(Regex.Match(index_multiPage, "SYS_MODEL\\s*=\\s*\"\\s*(?<modelName>MDR\\s*-\\s*i\\w{2}\\d{2})\\s*\"").Groups["modelName"].Value);
				}
			}

			// Example with ChannelNum 3: a recorder match gives ServerId 2 and keeps the
			// stream-type PortId. A video server match gives ServerId 0 and PortId 2, replacing
			// the stream-type choice.
			if (isMDR_i00xx)
			{
				serverId = numPort;
				Logger.dAelgGgQurS("The device is defined as MDR-i00xx video recorder");
			}

			if (isMDR_iVS0x)
			{
				serverId = 0;
				portId = numPort;
				Logger.dAelgGgQurS("The device is defined as the MDR-IVS0X video server");
			}

			return string.Format(
				"/cgi-bin/fwstream.cgi?ServerId={0}&PortId={1}&PauseTime=0&AppKey={2}&HeaderMode=0&BoundaryType=1&MuteFlag=0&FwCgiVer=0x0001",
				serverId,
				portId,
				fwKey);
		}

		protected override bool OpenStream(CancellationToken token)
		{
			Y5UlIf4uJcK(80);

			// EgJAOkijUNi checks the same flags before using these objects, so the flags must keep
			// their values while the stream is open.
			if (DeviceSettings.IsCamMDEnabled)
			{
				motionDetectionService = new MotionDetectionService(G7RlIDkevo7(), LWnlIhSvJ2E, gA1lI7NeW7O);
				motionDetectionService.Initialize();
			}

			if (DeviceSettings.IsIOProcessingOn)
			{
				ioAlarmProcessor = new IoAlarmProcessor(LovlI4TGHUC, 1);
			}

			return base.OpenStream(token);
		}

		protected override void ClearSources()
		{
			// Only the motion service has resources to free, and it is null when motion detection
			// was off at open.
			motionDetectionService?.FreeResources();
			base.ClearSources();
		}

		protected override void EgJAOkijUNi(Basic.Data.ByteDataChunk buf, string buffAsIs, Dictionary<string, string> headers)
		{
			// The parser reads the chunk from its buffer and start offset. KsIk2GMCaNP then gives
			// the count of leading bytes that is skipped before the payload is handed on.
			packetParser.FMmk295tFNX(buf.he0l1y8052u(), buf.Dlgl1SoLPTI());

			if (DeviceSettings.IsCamMDEnabled)
			{
				motionDetectionService.ProcessDetectionData(packetParser.ox1k2RlRpHr());
			}

			if (DeviceSettings.IsIOProcessingOn)
			{
				ioAlarmProcessor.ProcessAlarmInData(packetParser.VlBk2AsLIcW());
			}

			// Packets of streamPacketType go to frameCallback. G.711 audio goes to the audio sink
			// only when sound is on and is dropped otherwise, and any other packet type throws
			// NotSupportedException.
			if (packetParser.QSRk2mHDnQU() == streamPacketType)
			{
				frameCallback.Invoke(buf.he0l1y8052u(), buf.Dlgl1SoLPTI() + packetParser.KsIk2GMCaNP(),
					buf.YGfl1c7v8aL() - packetParser.KsIk2GMCaNP());
				return;
			}

			if (packetParser.QSRk2mHDnQU() == JesType.G711)
			{
				if (DeviceSettings.IsSoundOn)
				{
					aHRlYZs1wKc.oo9lCLkOKpj(buf.he0l1y8052u(), buf.Dlgl1SoLPTI() + packetParser.KsIk2GMCaNP(),
						buf.YGfl1c7v8aL() - packetParser.KsIk2GMCaNP(), audioConverter);
					return;
				}
			}
			else
			{
				throw new NotSupportedException("This type of frame cannot be processed.Package ID: " +
				                                packetParser.QSRk2mHDnQU());
			}
		}
	}
}
