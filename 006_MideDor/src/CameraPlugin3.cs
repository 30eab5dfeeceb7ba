/*
 * Registers one IP camera model with the host and receives its RTP media over an RTSP TCP
 * connection. The static constructor adds the model to the device-type registry. `Initialize`
 * installs the host's log manager, then registers the device type, its service factory and its
 * MPEG4 and MJPEG stream descriptions. `RtspSession2.ReceiveLoop` splits the interleaved byte
 * stream into channel frames and hands payloads to the matching `ChannelState` entries. Those
 * entries also keep per-stream sequence and frame-boundary state between packets. Between reads it
 * sends either an RTCP report or a `GET_PARAMETER` request to keep the session alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gardalor;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;


using System.ServiceModel;
using OutgoingPacket2 = ChannelState;
using RtspSessionSettings = RtspSessionState5;
using RtpPacket16 = RtpPacket6;
using ReceiverReportPacket4 = ReceiverReport;
using SourceDescriptionPacket = SourceDescriptionPacket4;
using ImageSettingsController = OnvifPtzController;

public class CameraPlugin3: IPlugin {
	public const string DeviceTypeGuidText = "1825A177-C400-43CB-A0AE-0AF9E4BBF4AF";
    public const string BrandName = "Huviron"; 
    public static Dictionary<Guid, string> ModelNames;
    /// <summary>
    /// Runs once when the type is first used and registers each GUID/model pair in `ModelNames`
    /// with `DeviceTypeRegistry`, so the model is known before any plugin instance initializes.
    /// </summary>
    static CameraPlugin3() {
        ModelNames = new Dictionary<Guid, string> { 

            {new Guid(DeviceTypeGuidText),"SK-N490XAI(DN)"},

		};
        foreach (Guid devTypeGuid in ModelNames.Keys) {
            DeviceTypeRegistry.RegisterModel(devTypeGuid, ModelNames[devTypeGuid]);
        }
    }

	public Guid Id {
		get {
			// A new `Guid` is parsed on every call, but it always has the same value.
			return new Guid("D4222037-E404-49E3-AACE-EF9F74851E47");
		}
	}

	public string Name {
		get {
			return BrandName;
		}
	}

	public string ProductName {
		get {
			return "Macroscop";
		}
	}

	/// <summary>
	/// The global log manager is assigned before registration, so everything registered afterwards
	/// logs through the host's manager.
	/// </summary>
	public void Initialize(IPluginHost host) {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDeviceTypes(host);
	}

    private void RegisterDeviceTypes(IPluginHost b) {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // Discovery is ONVIF-based and matches devices by the brand name as a case-insensitive
        // regular expression; the remaining arguments are passed as null, null and 0.
        regInfo.GetDiscoveryKit = delegate() {
			return new OnvifDiscoveryKit(
				new Regex(BrandName, RegexOptions.IgnoreCase),
				null, null, 0);
        };
        regInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.ManualFocus;

        // `subParams[0]` describes the primary stream and must exist. A format other than MJPEG or
        // MPEG4 leaves no stream class set for that slot.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {

            CameraService cameraService = new CameraService(conParam, subParams);
            cameraService.PtzController = new ImageSettingsController(conParam);
            if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG) {
                cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegCamera2);
            } else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4) {
                cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(Mpeg4Camera);
            }

            // The extra stream is configured only when exactly two parameter sets are given; any
            // further entries are ignored.
            if (subParams.Length == 2) {
                if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG) {
                    cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegCamera2);
                } else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4) {
                    cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(Mpeg4Camera);
                }
            }

            return cameraService;
        };

        // Dispatches to the static settings method of the stream class that matches the format. It
        // reports success even when the format matches neither branch and nothing is applied.
        regInfo.SetDeviceParameters = delegate (ConnectionParameters conParams, SubStreamParameters subParams) {

            if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG) {
                MjpegCamera2.SetCameraSettings(conParams, subParams);
            } else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4) {
                Mpeg4Camera.SetCameraSettings(conParams, subParams);
            }

            return true;
        };

        b.RegisterDevType(regInfo);

        // MPEG4//
        MediaStream_RegInfo mpeg4_regInfo = new MediaStream_RegInfo();
        // Both stream descriptions use the same device GUID as the device type, which links them
        // to the model registered above.
        mpeg4_regInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        mpeg4_regInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4;
        mpeg4_regInfo.ConnectionType = NetworkConnectionTypes.TCP;
        mpeg4_regInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        mpeg4_regInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mpeg4_regInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.QualityParameter, DeviceParameters.QualityParameter };
        b.RegisterMediaStreamInfo(mpeg4_regInfo);

        // MJPEG//
        MediaStream_RegInfo mjpeg_regInfo = new MediaStream_RegInfo();
        mjpeg_regInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        mjpeg_regInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG;
        mjpeg_regInfo.ConnectionType = NetworkConnectionTypes.TCP;
        mjpeg_regInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        mjpeg_regInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpeg_regInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.QualityParameter, DeviceParameters.QualityParameter };
        b.RegisterMediaStreamInfo(mjpeg_regInfo);
    }
}


/// <summary>
/// Holds the streams and shared channel list for one RTSP session, and demultiplexes
/// TCP-interleaved data for it.
/// </summary>
public class RtspSession2 {
    /// <summary>
    /// `ReceiveLoop` keeps each read and each refill within the first `BufferSize` bytes of the
    /// buffer.
    /// </summary>
    const int BufferSize = 1024 * 100;

    System.IO.Stream ConnectionStream;
    System.IO.Stream ControlStream;

    /// <summary>
    /// Each entry is matched to incoming frames by `MediaType` (the interleaved channel) and
    /// `Timestamp` (compared with the RTP payload type). The loop also stores per-stream state in
    /// each entry's `ChannelId` and `IsEnabled`.
    /// </summary>
    List<OutgoingPacket2> Packets;

    RtspSessionSettings RtspSession4;

    public RtspSession2(System.IO.Stream connectionStream, System.IO.Stream controlStream, List<OutgoingPacket2> packets, RtspSessionSettings session) {

        this.ConnectionStream = connectionStream;
        this.ControlStream = controlStream;
        this.Packets = packets;
        this.RtspSession4 = session;
    }

    /// <summary>
    /// Runs until the stream ends or cancellation is seen. Each interleaved frame is `'$'`, a
    /// channel byte and a 16-bit big-endian length: for example, `24 00 05 DC` is channel 0
    /// carrying 1500 bytes. Read failures throw; keep-alive write failures are only logged.
    /// </summary>
    public void ReceiveLoop(System.Threading.CancellationToken cancellationToken) {

        UInt32 ssrc = 0;
        int ntpSecondsBase = unchecked((int)0xC259CF00);
        // `DateTime.Now.Second` is 0–59, so the value varies by at most 59 above the fixed base.
        UInt32 ntpSeconds = (UInt32)(ntpSecondsBase + DateTime.Now.Second);

        // The interleaved header for the outgoing RTCP: `'$'`, channel 1 and a length of 52 bytes.
        // The receiver report and source description are appended after it.
        byte[] rtcpPacket = new byte[] { 0x24, 0x01, 0x00, 52 };
        byte[] receiverReport = ReceiverReportPacket4.BuildReceiverReport(ssrc, ntpSeconds, 0, 0, 0, 0, 0, 0);
        byte[] sourceDescription = SourceDescriptionPacket.BuildSourceDescription(ssrc, 1, 10, Dns.GetHostName());
        rtcpPacket = ByteArrayJoiner.Concat2(rtcpPacket, receiverReport).ToArray();
        rtcpPacket = ByteArrayJoiner.Concat2(rtcpPacket, sourceDescription).ToArray();

        int? keepAliveTimer = null;
        int bytesRead;
        int length = 0;
        int offset = 0;

        UInt16 sequenceNumber = 0;

        byte[] buffer = new byte[BufferSize*2];
        UInt16 lastSequenceNumber = 0;
        bool isActive = true;
        UInt32 lastTimestamp = 0;

        // Cancellation is checked only after a read returns, so a blocking read keeps the loop
        // waiting.
        while ((bytesRead = ConnectionStream.Read(buffer, 0, BufferSize)) > 0 && !cancellationToken.IsCancellationRequested) {

            offset = 0;
            
            while (offset < bytesRead) {

                // At least 4 bytes are needed to inspect a frame header or the `"RTSP"` signature.
                // Leftover bytes are moved to the buffer start, so the refill read appends
                // directly after them.
                while (bytesRead - offset < 4) {

                    int remaining = bytesRead - offset;
                    Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                    offset = 0;
                    bytesRead = remaining;

                    int read;
                    if ((read = ConnectionStream.Read(buffer, bytesRead, BufferSize - bytesRead)) <= 0)
                        throw new Exception("Ошибка чтения из сокета 1");

                    bytesRead += read;
                }
                
                if (buffer[offset] == 0x24) {
                    
                    offset++;

                    Byte channel = buffer[offset];

                    bool channelFound = false;
                    foreach (OutgoingPacket2 packet in Packets)
                        if (packet.MediaType == channel) {
                            channelFound = true;
                            break;
                        }

                    // Reads the two length bytes that follow the channel byte; `offset += 3` then
                    // lands on the first payload byte.
                    length = (buffer[offset + 1] << 8) + (buffer[offset + 2]);

                    offset += 3;

                    // Refills until the whole frame is contiguous in the buffer; compacting resets
                    // `offset` to 0, so the payload then starts at index 0.
                    while (bytesRead - offset < length) {

                        int remaining = bytesRead - offset;
                        Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                        offset = 0;
                        bytesRead = remaining;

                        int read;
                        if ((read = ConnectionStream.Read(buffer, bytesRead, BufferSize - bytesRead)) <= 0)
                            throw new Exception("Ошибка чтения из сокета 2");

                        bytesRead += read;
                    }

                    if (channelFound) {

                        RtpPacket16 rtpPacket = new RtpPacket16(buffer, offset, length);
                        ssrc = rtpPacket.Ssrc;

                        // With this flag set, the loop marks a frame boundary itself: the first
                        // packet seeds `lastTimestamp`, and each later video packet with a
                        // different timestamp gets `Marker` set. A stored value of 0 counts as
                        // unset.
                        if (RtspSession4.IsSecondFlag) {

                            if (lastTimestamp == 0) {
                                lastTimestamp = rtpPacket.Timestamp;
                            } else if (lastTimestamp != rtpPacket.Timestamp && this.RtspSession4.VideoPayloadNumber == rtpPacket.PayloadType) {
                                rtpPacket.Marker = true;
                                lastTimestamp = rtpPacket.Timestamp;
                            }
                        }

                        bool packetFound = false;
                        foreach (OutgoingPacket2 packet in Packets)
                            if (packet.MediaType == channel && packet.Timestamp == rtpPacket.PayloadType) {
                                packetFound = true;
                                break;
                            }

                        if (packetFound) {

                            // `ChannelId` holds the previous sequence number and `IsEnabled` holds
                            // whether the previous packet ended a frame.
                            sequenceNumber = rtpPacket.SequenceNumber;

                            foreach (OutgoingPacket2 packet in Packets)
                                if (packet.MediaType == channel && packet.Timestamp == rtpPacket.PayloadType) {
                                    lastSequenceNumber = packet.ChannelId;
                                    isActive = packet.IsEnabled;
                                    break;
                                }

                            // Delivers if the packet directly follows the previous one, with
                            // `UInt16` wraparound (65535 then 0 gives a difference of 1), or if
                            // the previous packet closed a frame. Otherwise `OnFrame` receives
                            // null to signal the gap.
                            if ((UInt16)(sequenceNumber - lastSequenceNumber) == 1 || isActive) {

                                foreach (OutgoingPacket2 packet in Packets)
                                    if (packet.MediaType == channel && packet.Timestamp == rtpPacket.PayloadType) {

                                        Byte[] data = null;
                                        // Prepends the entry's `Payload` bytes to the RTP payload,
                                        // except for key-frame entries in the middle of a frame.
                                        // For example, a 4-byte prefix and 1000 payload bytes give
                                        // 1004 bytes.
                                        if (packet.Payload != null && (packet.IsKeyFrame && isActive || !packet.IsKeyFrame)) {
                                            data = new byte[rtpPacket.PayloadLength + packet.Payload.Length];
                                            Buffer.BlockCopy(packet.Payload, 0, data, 0, packet.Payload.Length);
                                            Buffer.BlockCopy(rtpPacket.Data, rtpPacket.PayloadOffset, data, packet.Payload.Length, rtpPacket.PayloadLength);
                                        } else {
                                            data = new byte[rtpPacket.PayloadLength];
                                            Buffer.BlockCopy(rtpPacket.Data, rtpPacket.PayloadOffset, data, 0, rtpPacket.PayloadLength);
                                        }

                                        if (data != null && data.Length > 0)
                                            if (packet.OnFrame != null)
                                                packet.OnFrame(data, rtpPacket.Marker);

                                        // RTP header extension bytes are passed on separately
                                        // through `OnRawData`, whether or not frame data was
                                        // delivered.
                                        if (rtpPacket.HasExtension)
                                            packet.OnRawData(rtpPacket.ExtensionHeaderBytes);

                                        break;
                                    }
                            } else
                                foreach (OutgoingPacket2 packet in Packets)
                                    if (packet.MediaType == channel && packet.Timestamp == rtpPacket.PayloadType) {
                                        packet.OnFrame((Byte[])null, rtpPacket.Marker);

                                        if (rtpPacket.HasExtension)
                                            packet.OnRawData(rtpPacket.ExtensionHeaderBytes);

                                        break;
                                    }

                            // Records this packet's sequence number and whether it ended a frame;
                            // the next packet on the same stream uses these for its continuity
                            // test.
                            foreach (OutgoingPacket2 packet in Packets)
                                if (packet.MediaType == channel && packet.Timestamp == rtpPacket.PayloadType) {

                                    packet.ChannelId = sequenceNumber;
                                    packet.IsEnabled = false;
                                    if (rtpPacket.Marker)
                                        packet.IsEnabled = true;
                                    break;
                                }
                        }
                    }
                    // Skips the frame whether it was delivered or its channel had no entry.
                    offset += length;
                }
                
                else if (buffer[offset] == 0x52 && buffer[offset + 1] == 0x54 && buffer[offset + 2] == 0x53 && buffer[offset + 3] == 0x50) {
                    
                    // An RTSP text response is skipped by jumping to the next `'$'`. If none is in
                    // the buffer, data is compacted and read until one appears; if the buffer
                    // fills first, the loop throws.
                    int nextPacket = ByteSearch.IndexOf2(buffer, new byte[] { 0x24 }, offset, bytesRead - offset);
                    if (nextPacket != -1)
                        offset = nextPacket;
                    else {
                        bool nextPacketFound = false;
                        while (bytesRead - offset < BufferSize) {
                            int remaining = bytesRead - offset;
                            Buffer.BlockCopy(buffer, offset, buffer, 0, remaining);
                            offset = 0;
                            bytesRead = remaining;

                            int read;
                            if ((read = ConnectionStream.Read(buffer, bytesRead, BufferSize - bytesRead)) <= 0)
                                throw new Exception("Ошибка чтения из сокета 4");

                            bytesRead += read;

                            nextPacket = ByteSearch.IndexOf2(buffer, new byte[] { 0x24 }, offset, bytesRead - offset);
                            if (nextPacket != -1) {

                                offset = nextPacket;
                                nextPacketFound = true;
                                break;
                            }
                        }
                        if (!nextPacketFound) {
                            throw new Exception("Не найден следующий RTP-пакет.");
                        }
                    }
                } 
                else {
                    // Any other leading byte is treated as lost sync, resolved by searching for
                    // the next `'$'`. If there is none in the current data, the loop throws.
                    int nextPacket = ByteSearch.IndexOf2(buffer, new byte[] { 0x24 }, offset, bytesRead - offset);
                    if (nextPacket != -1)
                        offset = nextPacket;
                    else {
                        throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                    }
                }
            }

            // Checked once per completed read. `IntervalTimer.HasTimedOut` uses the state kept in
            // `keepAliveTimer` across iterations and an interval of `SessionTimeout2` seconds,
            // converted to milliseconds.
            if (RtspSession4.IsSetupComplete && IntervalTimer.HasTimedOut(ref keepAliveTimer, RtspSession4.SessionTimeout2 * 1000, false)) { 

                if (RtspSession4.IsEnabled) {
                    
                    //RTCP send packeet//
                    rtcpPacket[8] = (byte)(ssrc >> 24);
                    rtcpPacket[9] = (byte)((ssrc & 0x00FF0000) >> 16);
                    rtcpPacket[10] = (byte)((ssrc & 0x0000FF00) >> 8);
                    rtcpPacket[11] = (byte)(ssrc & 0x000000FF);

                    rtcpPacket[40] = (byte)(ssrc >> 24);
                    rtcpPacket[41] = (byte)((ssrc & 0x00FF0000) >> 16);
                    rtcpPacket[42] = (byte)((ssrc & 0x0000FF00) >> 8);
                    rtcpPacket[43] = (byte)(ssrc & 0x000000FF);

                    // Base64 text is pure ASCII, so its UTF-8 bytes equal its characters; this
                    // form is sent only when `IsFirstFlag` is set.
                    byte[] encodedPacket = System.Text.Encoding.UTF8.GetBytes(Convert.ToBase64String(rtcpPacket));

                    try {
                        // Returning here ends `ReceiveLoop` entirely, not just this keep-alive
                        // attempt.
                        if (ConnectionStream == null)
                            return;
                        
                        if (RtspSession4.IsFirstFlag)
                            ControlStream.Write(encodedPacket, 0, encodedPacket.Length);
                        else
                            ControlStream.Write(rtcpPacket, 0, rtcpPacket.Length);

                    } catch (System.Exception ex) {
                        Logger.WriteExceptionInfo(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                
                } else {
                    
                    // The post-increment gives each request a new CSeq and advances the session's
                    // counter. This request goes on `ConnectionStream`, unlike the RTCP report.
                    string findCmd = string.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n", RtspSession4.ContentBase2, RtspSession4.InitialSequence++, RtspSession4.SessionId3, RtspSession4.SpareNote);
                    byte[] request = System.Text.Encoding.ASCII.GetBytes(findCmd);
                    
                    try {
                        if (ConnectionStream == null)
                            return;

                        ConnectionStream.Write(request, 0, request.Length);

                    } catch (Exception ex) {
                        Logger.WriteExceptionInfo(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }

                }
            }
        }

        // Reached when the loop exits. End of stream leaves `bytesRead` at 0 or below and throws;
        // a cancellation exit follows a successful read, so the method returns normally.
        if (bytesRead <= 0) {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
