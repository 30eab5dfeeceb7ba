/*
 * Reads a camera's framed video stream and configures the camera over HTTP. SdvgStreamReader fills
 * the inherited buffer from the input stream and cuts it into length-prefixed packets. It joins
 * numbered parts into whole frames and hands each frame to the consumer with the matching header
 * type, writing a periodic keep-alive to a separate control stream. SamsungCameraStream asks the
 * camera, with Digest credentials, for the media path of the wanted format and the RTSP port
 * before the base connect runs, and its static SetCameraSettings pushes resolution, frame rate and
 * compression. CameraStreamWithoutHeader strips four leading bytes from each chunk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml.XPath;

using Basic;
using Basic.Data;
using Basic.Parsing.TransportLevel;
using Basic.Utils.Network;

using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Samsung.Cameras.SNC550.Video;


/// <summary>
/// Splits a byte stream into packets and packets into frames, using the buffer, offsets and input
/// stream inherited from ChunkParserBase.
/// </summary>
public class SdvgStreamReader : ChunkParserBase
{
    /// <summary>
    /// Checked in list order, and only the first consumer whose HeaderType matches a frame receives
    /// it.
    /// </summary>
    private List<SdvgStreamConsumer> consumers;
    private Stream controlStream;
    
        [System.Runtime.CompilerServices.SpecialName]
        public override Basic.Parsing.TransportLevel.ParserType ParserKind()
        {
            return Basic.Parsing.TransportLevel.ParserType.Sdvg;
        }
    
    /// <summary>
    /// The consumer list is kept by reference, not copied, and control may be null, in which case
    /// no keep-alive is sent.
    /// </summary>
    public SdvgStreamReader(Stream input, Stream control, List<SdvgStreamConsumer> streamConsumers)
    {
        inputStream = input;
        controlStream = control;
        consumers = streamConsumers;
    }
    
    /// <summary>
    /// Runs until the input stream returns no bytes or cancellation is seen after a read. A frame
    /// is handed on only when the next frame's first part arrives, so the frame in progress when
    /// the loop ends is not delivered.
    /// </summary>
    public void ReadFrames(CancellationToken cancellationToken)
    {
        byte[] responseBuffer = new byte[256];
        int? lastKeepAlive;
        lastKeepAlive = new int?();
        // Despite its name, this counts the bytes of the current frame collected so far in dst.
        int capacity = 0;
        int maxFrameSize = bufferSize;
        // Starts at the parser's buffer size; it is passed by ref to EnsureCapacity, so it may be
        // replaced while a frame grows.
        byte[] dst = new byte[maxFrameSize];
        SdvgPacket packet = null;
        // Set once a header's length field has been read, so the next pass waits for the whole
        // packet instead of re-reading the header.
        bool headerParsed = false;
        SdvgHeaderType currentHeaderType = SdvgHeaderType.None;
        int packetLength = 0;
        int lastPartNumber = 0;
        int bytesRead;
        while ((bytesRead = inputStream.Read(buffer, writeOffset, 102400)) > 0 && !cancellationToken.IsCancellationRequested)
        {
            writeOffset = writeOffset + bytesRead;
            availableLength = writeOffset - readOffset;
            if (bytesRead <= 0)
            {
                throw new Exception("Error reading from socket 1");
            }
            if (availableLength < SdvgPacket.HeaderSize)
            {
                continue;
            }
            // Each pass either reads a header length or consumes one full packet, and it stops
            // when fewer than a header's worth of bytes remain unread.
            while (availableLength >= SdvgPacket.HeaderSize)
            {
                if (headerParsed)
                {
                    // Blocks reading more data until the whole packet is buffered.
                    while (availableLength < packetLength)
                    {
                        // When fewer than 102400 bytes remain after writeOffset, the unread bytes
                        // are moved to the start of the buffer first, so the next read does not
                        // run past the end.
                        if ((bufferSize - writeOffset) < 102400)
                        {
                            Buffer.BlockCopy(buffer, readOffset, buffer, 0, availableLength);
                            readOffset = 0;
                            writeOffset = availableLength;
                        }
                        base.EnsureCapacity(102400);
                        bytesRead = inputStream.Read(buffer, writeOffset, 102400);
                        writeOffset += bytesRead;
                        availableLength = writeOffset - readOffset;
                        if (bytesRead <= 0)
                        {
                            throw new Exception("Error reading from socket 2");
                        }
                    }
                    packet = new SdvgPacket(buffer, readOffset, packetLength);
                    // The packet's bytes are consumed here, before its fields are checked, so a
                    // bad signature only logs and parsing goes on.
                    readOffset += packetLength;
                    availableLength = writeOffset - readOffset;
                    if (packet.Signature != SdvgPacket.ExpectedSignature)
                    {
                        Logger.Warning("Signature does not coincide!");
                    }
                    // Part 0x80 opens a new frame, so whatever frame was being collected is
                    // delivered first, as a fresh array sized to exactly its byte count.
                    if (packet.PartNumber == 0x80)
                    {
                        if (capacity > 0)
                        {
                            byte[] src = new byte[capacity];
                            Buffer.BlockCopy(dst, 0, src, 0, capacity);
                            foreach (SdvgStreamConsumer consumer in consumers)
                            {
                                if (consumer.HeaderType == currentHeaderType)
                                {
                                    consumer.DataHandler(src);
                                    break;
                                }
                            }
                            capacity = 0;
                            lastPartNumber = 0;
                        }
                        currentHeaderType = packet.HeaderType;
                        base.EnsureCapacity(ref dst, maxFrameSize, capacity, packet.PayloadLength);
                        Buffer.BlockCopy(packet.Payload, 0, dst, capacity, packet.PayloadLength);
                        capacity += packet.PayloadLength;
                        lastPartNumber = packet.PartNumber;
                    }
                    else if (lastPartNumber == (packet.PartNumber - 1))
                    {

                        lastPartNumber = packet.PartNumber;
                        base.EnsureCapacity(ref dst, maxFrameSize, capacity, packet.PayloadLength);
                        Buffer.BlockCopy(packet.Payload, 0, dst, capacity, packet.PayloadLength);
                        capacity += packet.PayloadLength;
                    }
                    else
                    {
                        // A gap in part numbers drops the partial frame. Later parts are then also
                        // dropped until the next 0x80, since lastPartNumber 0 matches no part
                        // after 1.
                        capacity = 0;
                        lastPartNumber = 0;
                    }
                    headerParsed = false;
                }
                else
                {
                    // The packet length is a little-endian 16-bit value at header bytes 6 and 7.
                    // For example, 0x10 then 0x02 gives 0x0210, which is 528 bytes, header
                    // included.
                    packetLength = (buffer[readOffset + 6] | (buffer[readOffset + 7] << 8));
                    if (packetLength < SdvgPacket.HeaderSize)
                    {
                        throw new Exception("Invalid packet length " + packetLength);
                    }
                    headerParsed = true;
                }
            }
            // Unread bytes are shifted to the front after each batch, so readOffset is 0 again
            // before the next Read.
            if (availableLength > 0)
            {
                Buffer.BlockCopy(buffer, readOffset, buffer, 0, availableLength);
            }
            readOffset = 0;
            writeOffset = availableLength;
            base.EnsureCapacity(102400);
            // About every 5000 ms, a fixed request is written to the control stream and a reply of
            // the same length is read into responseBuffer. Any failure there is swallowed so that
            // video reading continues.
            if (RtcpTimer.IsElapsed(ref lastKeepAlive, 5000.0, false))
            {
                byte[] keepAliveRequest = new byte[] { 0x53, 0x44, 0x56, 0x52, 0, 0x10, 12, 0, 0x19, 0x7d, 0, 1, 4, 0, 0, 0 };
                try
                {
                    // Without a control stream, the keep-alive is skipped and reading goes on.
                    if (controlStream == null)
                    {
                        continue;
                    }
                    controlStream.Write(keepAliveRequest, 0, keepAliveRequest.Length);
                    controlStream.Read(responseBuffer, 0, keepAliveRequest.Length);
                }
                catch
                {
                }
            }
        }
    }
}

/// <summary>
/// Before the base connection starts, it works out the host, the media path for the requested
/// format and the RTSP port.
/// </summary>
public class SamsungCameraStream : CameraStreamBase
{
    // Methods
    public SamsungCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        PlayerRegistry.SetActive(true);
    }

    /// <summary>
    /// Returns false without attempting the base connect when either the media path or the RTSP
    /// port cannot be found.
    /// </summary>
    protected override bool Connect(CancellationToken cancellationToken)
    {
        if (!DetectStreamSettings())
        {
            return false;
        }
        return base.Connect(cancellationToken);
    }
    
    /// <summary>
    /// The order matters: GetMediaPath must run while controlPort still holds the HTTP port taken
    /// from the address, because GetRtspPort then overwrites controlPort with the RTSP port. The
    /// host falls back to the whole address and the port to 80.
    /// </summary>
    private bool DetectStreamSettings()
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        mediaPath = GetMediaPath();
        if (string.IsNullOrEmpty(mediaPath))
        {
            return false;
        }
        controlPort = GetRtspPort();
        if (controlPort < 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Picks the first "profilename[n]" line that also names the requested format and returns the
    /// path of profile n+1. For example, profilename[2] with H.264 gives "/profile3/media.smp". For
    /// any other format, searchValue stays empty, so the first profilename line matches. Returns
    /// null when nothing matches.
    /// </summary>
    private string GetMediaPath()
    {
        // Definition Mediaputi.
        Uri uri = new Uri(string.Format("http://{0}:{1}{2}", host, controlPort, "/home/monitoring.cgi"));
        CredentialCache nwc = new CredentialCache();
        nwc.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", CameraCredentials);
        string[] arrAnswer = CameraHttpClient3.GetResponseLines( nwc, uri.AbsoluteUri);
        Logger.Debug("Definition Mediaputi." + Environment.NewLine + "Request: " + uri.AbsoluteUri + Environment.NewLine + "Answer: " + string.Join("\n", arrAnswer));
        string searchValue = "";
        if (subParams.StreamFormat == VideoStreamFormats.H264)
        {
            searchValue = "H.264";
        }
        else if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
        {
            searchValue = "MJPEG";
        }
        else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
        {
            searchValue = "MPEG4";
        }
        foreach (string str in arrAnswer)
        {
            if (str.Contains("profilename[") && str.Contains(searchValue))
            {
                int index = int.Parse(ResponseParser.ExtractValue(str, "profilename", new char[] { '[' }, new char[] { ']' }));
                return string.Format("/profile{0}/media.smp", ++index);
            }
        }
        return null;
    }

    /// <summary>
    /// Takes the first line containing rtsp_port and parses the text between ':' and a space.
    /// Returns -1, which DetectStreamSettings treats as failure, when no such line exists.
    /// </summary>
    private int GetRtspPort()
    {
        // Definition RTSP port.
        Uri uri = new Uri(string.Format("http://{0}:{1}{2}", host, controlPort, "/cgi-bin/basic.cgi?msubmenu=ip&action=view"));
        CredentialCache nwc = new CredentialCache();
        nwc.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", CameraCredentials);
        string[] arrAnswer = CameraHttpClient3.GetResponseLines( nwc, uri.AbsoluteUri);
        Logger.Debug("Definition RTSP port." + Environment.NewLine + "Request: " + uri.AbsoluteUri + Environment.NewLine + "Answer: " + string.Join("\n", arrAnswer));
        foreach (string str in arrAnswer)
        {
            if (str.Contains("rtsp_port"))
            {
                string strPort = ResponseParser.ExtractValue(str, "rtsp_port", new char[] { ':' }, new char[] { ' ' });
                return int.Parse(strPort);
            }
        }
        return -1;
    }

    protected override string GetAuthPath()
    {
        return null;
    }

    protected override string GetSnapshotPath()
    {
        return null;
    }

    /// <summary>
    /// Sends up to three apply requests. Each one is sent only when the parameters do not say to
    /// keep the camera's own setting. GetStreamType runs first, so an unsupported format throws
    /// before any request goes out.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // This URI only sets the authority for the Digest credential, while the apply requests are
        // built from conParams.Address as given.
        Uri uri = new Uri(string.Format("http://{0}:{1}{2}", host, port, "/cgi-bin/basic.cgi?msubmenu=ip&action=view"));
        CredentialCache nwc = new CredentialCache();
        nwc.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", credential);

        string request;
        string streamType = GetStreamType(subParams);
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string resolution = ResolutionFormatter.Format(subParams.VideoResolution);
            int indexX = resolution.IndexOf("x");

            // Reads the width from the formatted resolution, taking the text from index 3 up to
            // the first 'x'.
            int width = int.Parse(resolution.Substring(3, indexX - 3));
            // Maps the width to the camera's resolution index: 704 or more gives 0, 640 to 703
            // gives 1, 352 to 639 gives 2, and 320 or less gives 3. A width from 321 to 351 leaves
            // the formatted string in place.
            if (width >= 704)
            {
                resolution = "0";
            }
            else if (width >= 640 && width < 704)
            {
                resolution = "1";
            }
            else if (width >= 352 && width < 640)
            {
                resolution = "2";
            }
            else if (width <= 320)
            {
                resolution = "3";
            }

            request = string.Format("http://{0}/cgi-bin/basic.cgi?msubmenu=video&action=apply&{2}_resolution={1}", conParams.Address, resolution, streamType);
            string[] arrAnswer = CameraHttpClient3.GetResponseLines( nwc, request);
            Logger.Debug("Change permission." + Environment.NewLine + "Request: " + request + Environment.NewLine + "Answer: " + Environment.NewLine + string.Join("\n", arrAnswer));
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            request = string.Format("http://{0}/cgi-bin/basic.cgi?msubmenu=video&action=apply&{2}_frate={1}", conParams.Address, subParams.LiveFrameRate, streamType);
            string[] arrAnswer = CameraHttpClient3.GetResponseLines( nwc, request);
            Logger.Debug("Shift FPS." + Environment.NewLine + "Request: " + request + Environment.NewLine + "Answer: " + Environment.NewLine + string.Join("\n", arrAnswer));
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Integer scaling of the compression level. For example, level 0 gives 1, level 5
            // gives (10+95)/10 = 10, and level 10 gives 20.
            int level = (10 + subParams.CompressionLevel * 19) / 10;
            request = string.Format("http://{0}/cgi-bin/basic.cgi?msubmenu=video&action=apply&{2}_compression={1}", conParams.Address, level, streamType);
            string[] arrAnswer = CameraHttpClient3.GetResponseLines( nwc, request);
            Logger.Debug("Change compression." + Environment.NewLine + "Request: " + request + Environment.NewLine + "Answer: " + Environment.NewLine + string.Join("\n", arrAnswer));
        }
    }

    /// <summary>
    /// Returns the prefix used in the apply parameter names, such as h4_resolution.
    /// </summary>
    private static string GetStreamType(SubStreamParameters subParams)
    {
        if (subParams.StreamFormat == VideoStreamFormats.H264)
        {
            return "h4";
        }
        if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
        {
            return "m4";
        }
        if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
        {
            return "mp";
        }
        throw new NotImplementedException("Stream format not supported");
    }
}

/// <summary>
/// Handles streams whose chunks carry four extra leading bytes before the payload.
/// </summary>
public class CameraStreamWithoutHeader : SamsungCameraStream
{
    public CameraStreamWithoutHeader(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void ProcessChunk(ByteDataChunk chunk, bool isKeyFrame, double timestamp)
    {
        if (chunk == null)
        {
            base.ProcessChunk(null, isKeyFrame, timestamp);
        }
        else
        {
            // Moves the start forward and shrinks the length by 4, so the chunk must hold at least
            // four bytes. A null chunk is passed through unchanged.
            chunk.BeginOffset = chunk.BeginOffset + 4;
            chunk.Length -= 4;
            base.ProcessChunk(chunk, isKeyFrame, timestamp);
        }
    }
}
