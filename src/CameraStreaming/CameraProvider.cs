using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel;
using MideDor.DevCon.EasyN.Basic.RTP.Core;
using StreamHelpers;

namespace CameraStreaming
{
    /// <summary>
    /// RTSP session with a camera over a single TCP connection.
    /// Every command result is reported as <see cref="bool"/>.
    /// </summary>
    public abstract class CameraProviderBaseRtsp : RtspSessionBase
    {

        protected TcpClient TcpConnection = null;

        public CameraProviderBaseRtsp(string Url, string user, RtspStreamType streamType
            , string RtspSuffix, int RtspPort, string Password, bool Orientation
            , bool reverseartsp)
            : base(Url, user, streamType, RtspSuffix
            , RtspPort, Password, Orientation, reverseartsp)
        { }

        public override bool Disconnect()
        {

            // The base session is closed before the socket. The result is kept so a clean socket
            // close still reports the base result.
            bool ret = base.Disconnect();
            try
            {
                if (TcpConnection != null)
                {
                    // Very short timeouts keep Close from waiting on pending I/O.
                    TcpConnection.SendTimeout = 1;
                    TcpConnection.ReceiveTimeout = 1;
                    TcpConnection.Close();
                    TcpConnection = null;
                }
            }
            catch (Exception ex)
            {

                Logger.LogException(ex, "");
                // A failure while closing returns false even when the base disconnect succeeded.
                return false;
            }
            return ret;
        }

        protected override bool Connect()
        {
            try
            {
                // Any previous socket is closed before a new one is created, so each session only
                // ever owns one connection.
                if (TcpConnection != null)
                {
                    TcpConnection.Close();
                    TcpConnection = null;
                }

                TcpConnection = SocketFactory.CreateTcpClient(SendTimeOut, ReceiveTimeOut);


                TcpConnection.Connect(IPAddress, RTSPPort);
                // CameraAddress is set only after the TCP connect succeeds. DESCRIBE, SETUP and
                // PLAY all build their request URL from it.
                Session.CameraAddress = "rtsp://" + IPAddress + ":" + RTSPPort.ToString() + RtspSuffix;
            }
            catch (Exception ex)
            {
                // On failure the half-open client is discarded, so later commands see null and
                // return false or null.
                if (TcpConnection != null)
                {
                    TcpConnection.Close();
                    TcpConnection = null;
                }
                Logger.LogCritical(String.Format("Unsuccessful establishment of a camera with a camera. \n{0}", ex));
                return false;
            }
            return true;
        }

        protected override bool SendCommand(String cmd, RtspCommandType type)
        {
            try
            {
                // A missing connection is reported as false instead of an exception.
                if (TcpConnection != null)
                    if (TcpConnection.GetStream() != null)
                        return WriteRequest(TcpConnection.GetStream(), cmd, type);
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Error when sending data Camera via RTSP Protocol when establishing a connection.");
                return false;
            }
        }

        protected override String ReadResponse(int SIZE, RtspCommandType type)
        {
            try
            {
                if (TcpConnection != null)
                    if (TcpConnection.GetStream() != null)
                        return ReadReply(TcpConnection.GetStream(), bufferRtsp, SIZE, type);
                return null;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Error reading data from the Camera via the RTSP protocol when establishing a connection.");
                return null;
            }
        }

        protected override string BuildDescribeRequest()
        {
            // Every request increments intCSeqValue, so the requests must be built in the order
            // they are sent. The credentials are sent with each request as Basic "user:password"
            // in Base64.
            return string.Format("DESCRIBE {0} RTSP/1.0\r\n" +
              "CSeq: {1}\r\n" +
              "User-Agent: {2}\r\n" +
              "Authorization: Basic {3}\r\n" +
              "Accept: application/sdp\r\n\r\n", Session.CameraAddress, intCSeqValue++, AppSettings.UserAgent, CryptoHelper.Base64Encode(string.Format("{0}:{1}", user, Password)));
        }

        protected override bool CheckDescribeResponse(string respVal)
        {
            String resp = TextParser.ExtractBetweenChars(respVal, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
            // Only status 200 counts as success. An empty status fails. A status that is not a
            // number makes Convert.ToInt32 throw instead of returning false.
            if (resp == string.Empty || Convert.ToInt32(resp) != 200)
                return false;
            return true;
        }
        protected override String BuildSetupRequest()
        {
            return string.Format("SETUP {0}/{4} RTSP/1.0\r\n" +
               "CSeq: {1}\r\n" +
               "User-Agent: {2}\r\n" +
               "Authorization: Basic {3}\r\n" +
               "Transport: RTP/AVP/TCP;unicast\r\n\r\n",
               Session.CameraAddress, intCSeqValue++, AppSettings.UserAgent
               , CryptoHelper.Base64Encode(string.Format("{0}:{1}", user, Password))
               , Session.SpropType);
        }
        protected override Boolean CheckSetupResponse(string respVal)
        {
            String resp = TextParser.ExtractBetweenChars(respVal, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
            if (resp == string.Empty || Convert.ToInt32(resp) != 200)
                return false;
            return true;
        }

        protected override String BuildSetupSessionRequest()
        {
            // Any query string is removed from the suffix, because the control path is appended
            // after it. For example, "/live?ch=1" becomes "/live".
            int pos = RtspSuffix.IndexOf("?");
            string suffix = string.Empty;
            if (pos == -1)
            {
                suffix = RtspSuffix;
            }
            else
            {
                suffix = RtspSuffix.Substring(0, pos);
            }
            return string.Format("SETUP rtsp://{0}:{7}{6}/{2} RTSP/1.0\r\n" +
               "CSeq: {1}\r\n" +
               "Session: {3}\r\n" +
               "User-Agent: {4}\r\n" +
               "Authorization: Basic {5}\r\n" +
               "Transport: RTP/AVP/TCP;unicast\r\n\r\n",
               IPAddress, intCSeqValue++, Session.ControlPath
               , Session.SessionId, AppSettings.UserAgent
               , CryptoHelper.Base64Encode(string.Format("{0}:{1}", user, Password)), suffix, RTSPPort);
        }

        protected override Boolean CheckSetupSessionResponse(string respVal)
        {
            String resp = TextParser.ExtractBetweenChars(respVal, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
            if (resp == string.Empty || Convert.ToInt32(resp) != 200)
                return false;
            return true;
        }



        protected override String BuildPlayRequest()
        {
            return string.Format("PLAY {0} RTSP/1.0\r\n" +
               "CSeq: {1}\r\n" +
               "User-Agent: {2}\r\n" +
               "Authorization: Basic {3}\r\n" +
               "Session: {4}\r\n\r\n",
               Session.CameraAddress, intCSeqValue++, AppSettings.UserAgent
               , CryptoHelper.Base64Encode(string.Format("{0}:{1}", user, Password))
               , Session.SessionId);
        }

        protected override Boolean CheckPlayResponse(string respVal)
        {
            String resp = TextParser.ExtractBetweenChars(respVal, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
            if (resp == string.Empty || Convert.ToInt32(resp) != 200)
                return false;
            return true;
        }

        protected override String BuildTeardownRequest()
        {
            return string.Format("TEARDOWN {0} RTSP/1.0\r\n" +
               "CSeq: {1}\r\n" +
               "User-Agent: {2}\r\n" +
               "Authorization: Basic {3}\r\n" +
               "Session: {4}\r\n\r\n",
               Session.CameraAddress, intCSeqValue++, AppSettings.UserAgent
               , CryptoHelper.Base64Encode(string.Format("{0}:{1}", user, Password))
               , Session.SessionId);
        }

        protected override Boolean CheckTeardownResponse(string respVal)
        {
            String resp = TextParser.ExtractBetweenChars(respVal, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
            if (resp == string.Empty || Convert.ToInt32(resp) != 200)
                return false;
            return true;
        }

    }


    public class BufferedStreamReader2
    {
        protected Stream InputStream;

        // Byte Array of DataStream
        protected byte[] ReadBuffer;

        protected int ChunkSize;

        // Position from which buffered data is consumed
        protected int ReadPosition;

        // Count of buffered bytes not consumed yet
        protected int AvailableBytes;

        // End position of data
        protected int WritePosition;

        // Allocated buffer size
        protected int BufferCapacity = 262144; // 256kb

        public BufferedStreamReader2(Stream pStream)
        {
            this.InputStream = pStream;
            this.ReadBuffer = new byte[BufferCapacity];
            ReadPosition = 0;
            WritePosition = 0;
            AvailableBytes = 0;
        }

        public int FillFromStream(int SIZE)
        {
            EnsureCapacity(SIZE);
            // Stream.Read may return fewer bytes than requested, and returns 0 at end of stream.
            // Both positions advance only by the number of bytes actually read.
            int readBytes = InputStream.Read(ReadBuffer, WritePosition, SIZE);
            WritePosition += readBytes;
            AvailableBytes = WritePosition - ReadPosition;
            return readBytes;
        }

        public void EnsureCapacity(int size)
        {
            // Grows the buffer in steps of the requested size until the space after WritePosition
            // can hold it. More than 20 MB of buffered data is treated as a broken stream and
            // throws.
            while (BufferCapacity - WritePosition < size)
            {
                if (BufferCapacity > 20971520) // 20 mega byte
                {
                    throw new System.IO.IOException("Buffer frames reached " + BufferCapacity.ToString() + " B (camera shut incorrect data)");
                }
                Array.Resize(ref ReadBuffer, BufferCapacity + size);
                BufferCapacity += size;
            }
        }

        public void GrowArray(
            byte[] h264CodecDataBuf
            , int endPosition
            , int dataByteCount
            , int dataBufsize)
        {
            // Array.Resize assigns a new array only to the local parameter, and endPosition is a
            // by-value copy. The caller therefore sees neither the resized buffer nor the new
            // size.
            while (endPosition - dataByteCount < dataBufsize)
            {
                if (endPosition > 20971520) // 20 mega byte
                {
                    throw new System.IO.IOException("Buffer frames reached " + endPosition.ToString() + " B (camera shut incorrect data)");
                }
                Array.Resize(ref h264CodecDataBuf, endPosition + dataBufsize);
                endPosition += dataBufsize;
            }
        }

        public virtual byte[] ReadNextFragment() { return null; }
    }

    public class Mpeg4FrameAssembler2
    {

        /// <summary>
        /// Pool the assembled frame data is allocated from.
        /// </summary>
        protected DeviceEvents.FrameBufferPool FramePool;
        public Mpeg4FrameAssembler2.FrameReceivedHandler FrameCallback;

        // Sequence, visual object and video object layer headers joined together
        protected byte[] ConfigData;
        protected Gardalor.Frames.RawFrame[]
            FrameBuffer;

        protected long LastTimestamp;

        protected long SequenceBase;

        protected long Duration;

        // P frames since the last I frame
        protected long GovFrameCount;

        protected byte[] SequenceHeader;
        protected byte[] VisualObjectHeader;
        protected byte[] VideoObjectLayer;

        /// <summary>
        /// P frames are dropped until the first I frame has arrived.
        /// </summary>
        protected bool AwaitingIFrame = true;

        protected List<ByteSearch.FrameFragment>
            FragmentList = new List<ByteSearch.FrameFragment>();

        public Mpeg4FrameAssembler2()
        {
            // Creates a 16 MB pool with a 512 KB block size.
            FramePool = BufferFactory.GetInstance().CreatePool(16777216L, 524288);

            FrameBuffer = new Gardalor.Frames.RawFrame[512];
        }

        /// <summary>
        /// Forgets the stored headers and the collected fragments.
        /// </summary>
        public virtual void Reset()
        {
            AwaitingIFrame = true;
            SequenceHeader = null;
            VisualObjectHeader = null;
            VideoObjectLayer = null;
            ConfigData = null;
            FragmentList.Clear();
        }

        /// <summary>
        /// Joins the headers in the fixed order: sequence, visual object, video object layer.
        /// Callers must make sure that all three are non-null.
        /// </summary>
        private void BuildConfigData()
        {
            this.ConfigData = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayer.Length];

            System.Buffer.BlockCopy(SequenceHeader, 0,
                this.ConfigData, 0, SequenceHeader.Length);

            System.Buffer.BlockCopy(VisualObjectHeader, 0,
                this.ConfigData, SequenceHeader.Length, VisualObjectHeader.Length);

            System.Buffer.BlockCopy(VideoObjectLayer, 0, this.ConfigData,
                SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayer.Length);
        }

        /// <summary>
        /// Copies the optional ConfigData followed by every collected fragment into one contiguous
        /// array, then hands it to FramePool. The total size is summed first so the array is
        /// allocated exactly once.
        /// </summary>
        private DeviceEvents.FrameBuffer AssembleFrame(bool withConfig)
        {
            int size = 0;
            if (withConfig)
                size += ConfigData.Length;
            foreach (ByteSearch.FrameFragment fragment in FragmentList)
                size += fragment.Length;

            byte[] data = new byte[size];
            int position = 0;
            if (withConfig)
            {
                System.Buffer.BlockCopy(ConfigData, 0, data, position, ConfigData.Length);
                position += ConfigData.Length;
            }
            foreach (ByteSearch.FrameFragment fragment in FragmentList)
            {
                System.Buffer.BlockCopy(fragment.Data, fragment.Offset, data, position, fragment.Length);
                position += fragment.Length;
            }
            return FramePool.Allocate(data);
        }

        public void ProcessFrame(byte[] data, int offset, int length, Guid sourceId, ref long timestamp)
        {
            Gardalor.Frames.Video.RawMPEG4Frame frame = ParseFrame(data, offset, length, sourceId, ref timestamp);
            if (frame != null)
                FrameCallback.Invoke(frame);
        }

        protected Gardalor.Frames.Video.RawMPEG4Frame ParseFrame(byte[] data, int offset, int length, Guid sourceId, ref long timestamp)
        {
            Gardalor.Frames.Video.RawMPEG4Frame frame = null;
            // Rejects null data, chunks shorter than the four-byte start code, and ranges that run
            // past the end of the array. In all of these cases nothing is produced and no state
            // changes.
            if (data == null || length < 4 || data.Length - offset < length)
                return frame;

            // Reads the fourth byte of the start code. This assumes the chunk begins with a start
            // code whose first three bytes are already known, so only this byte tells the unit
            // types apart.
            int startCode = data[offset + 3];

            // Visual object sequence (0xB0), visual object (0xB5) and video object layer (0x20 - 0x2F) headers
            if (startCode == 0xB0 || startCode == 0xB5 || (startCode >= 0x20 && startCode <= 0x2F))
            {
                bool changed = false;
                if (startCode == 0xB0)
                {
                    // The stored header is only replaced when its bytes differ from the incoming
                    // ones. Repeated identical headers therefore leave ConfigData alone and do not
                    // rebuild it.
                    if (!ByteSearch.AreEqual(SequenceHeader, 0, SequenceHeader == null ? 0 : SequenceHeader.Length, data, offset, length))
                    {
                        SequenceHeader = new byte[length];
                        Array.Copy(data, offset, SequenceHeader, 0, length);
                        changed = true;
                    }
                }
                else if (startCode == 0xB5)
                {
                    if (!ByteSearch.AreEqual(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, data, offset, length))
                    {
                        VisualObjectHeader = new byte[length];
                        Array.Copy(data, offset, VisualObjectHeader, 0, length);
                        changed = true;
                    }
                }
                else if (!ByteSearch.AreEqual(VideoObjectLayer, 0, VideoObjectLayer == null ? 0 : VideoObjectLayer.Length, data, offset, length))
                {
                    VideoObjectLayer = new byte[length];
                    Array.Copy(data, offset, VideoObjectLayer, 0, length);
                    changed = true;
                }

                // ConfigData is built only after all three headers have arrived and are non-empty.
                // Until that happens, the check below drops every picture chunk.
                if (changed && SequenceHeader != null && VisualObjectHeader != null && VideoObjectLayer != null
                    && SequenceHeader.Length != 0 && VisualObjectHeader.Length != 0 && VideoObjectLayer.Length != 0)
                    BuildConfigData();
                // Header chunks never produce a frame. They are also never added to FragmentList.
                return frame;
            }

            if (ConfigData == null)
                return frame;

            // Every non-header chunk is collected, not only VOP start codes. Those chunks are
            // emitted in front of the VOP that follows them.
            FragmentList.Add(new ByteSearch.FrameFragment(data, offset, length));

            // Video object plane
            if (startCode == 0xB6)
            {
                // A VOP of exactly four bytes has no coding type byte. Its chunk stays in
                // FragmentList and is joined to the next frame.
                if (length < 5)
                    return frame;

                int codingType = data[offset + 4] >> 6;
                switch (codingType)
                {
                    case 0:
                        Gardalor.Frames.Video.RawMPEG4IFrame iframe = new Gardalor.Frames.Video.RawMPEG4IFrame();
                        iframe.UndecodedRefData = AssembleFrame(true);
                        frame = PrepareIFrame(iframe);
                        AwaitingIFrame = false;
                        break;
                    case 1:
                        if (!AwaitingIFrame)
                        {
                            Gardalor.Frames.Video.RawMPEG4PFrame pframe = new Gardalor.Frames.Video.RawMPEG4PFrame();
                            pframe.UndecodedRefData = AssembleFrame(false);
                            frame = PreparePFrame(pframe);
                        }
                        else
                        {
                            FragmentList.Clear();
                        }
                        break;
                    case 2:
                        // B and S coding types throw an exception rather than being skipped. The
                        // FragmentList is not cleared on that path.
                        throw new Exception("Invalid frame type: frame type = b");
                    default:
                        throw new Exception("Invalid frame type (frame is not I, P, B, S)");
                }
                // The list is cleared after every coded VOP, so each frame contains only the
                // chunks received since the previous VOP.
                FragmentList.Clear();
            }
            return frame;
        }

        protected Gardalor.Frames.Video.RawMPEG4IFrame PrepareIFrame(Gardalor.Frames.Video.RawMPEG4IFrame frame)
        {
            GovFrameCount = 0;
            frame.SpecInitData = ConfigData;
            return frame;
        }

        protected Gardalor.Frames.Video.RawMPEG4PFrame PreparePFrame(Gardalor.Frames.Video.RawMPEG4PFrame frame)
        {
            this.GovFrameCount++;

            if (this.GovFrameCount > AlarmTriggerSink.MaxGopSize)
                throw new ApplicationException("Too large gov size (more " + AlarmTriggerSink.MaxGopSize.ToString() + "), reduce the size of the GOV in the camera setting.");
            return frame;
        }

        public delegate void FrameReceivedHandler(Gardalor.Frames.Video.RawMPEG4Frame frame);
    }

    public abstract class TcpFrameProvider : LegacyHttpCameraStream
    {
        protected Byte StreamIndex;
        protected TcpClient DataConnection = null;
        protected Stream DataStream = null;
        private readonly AlarmTriggerSink frameValidator;
        private FrameChannel frameChannel;

        public TcpFrameProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters mCP
            , Gardalor.RealTimeFrameProviding.SubStreamParameters mSSP)
            : base(mCP, mSSP)
        {
            // The usenalunitvalidation setting defaults to false when it is not configured.
            Boolean usenalunitvalidation = this.GetIBValue("usenalunitvalidation", false);

            frameValidator = new FavorEnumerator(usenalunitvalidation);
        }

        protected override void ClearSources()
        {
            if (DataConnection != null)
            {
                DataConnection.Close();
                DataConnection = null;
            }
        }

        protected override void PlaybackLoop(CancellationToken ct)
        {
            byte[] RTPStream = { 0x30, 0x33, 0x77, 0x62 };
            int indexstart = 0;

            int pos = 0;

            frameChannel =
                new FrameChannel(ReferenceDataBuilder);
            frameChannel.FrameConstructed +=
                new Action<Gardalor.Frames.Video.RawVideoFrame>(this.RaiseFrameProvidedRaw);
            FrameSource2 source = FrameSources.Resolve<FrameSource2>(SourceKey);

            while (!ct.IsCancellationRequested)
            {
                Basic.Data.ByteDataChunk recvmemory = source.ReadNextFragment(ct);

                // The payload start code 00 00 00 01 is expected either at byte 22 or at byte 30
                // of the fragment. Any other layout is rejected as a parsing error.
                if (recvmemory[22] == 0x00 && recvmemory[23] == 0x00 && recvmemory[24] == 0x00 && recvmemory[25] == 0x01)
                {
                    indexstart = 22;
                }
                else if (recvmemory[30] == 0x00 && recvmemory[31] == 0x00 && recvmemory[32] == 0x00 && recvmemory[33] == 0x01)
                {
                    indexstart = 30;
                }
                else { throw new ParsingException("Invalid frame header"); }

                // Searches for the next embedded marker after the payload start. When the marker
                // is found, the payload is cut at that position.
                pos = ByteSearch.BMFind(
                    recvmemory.Buffer,
                    RTPStream,
                    recvmemory.BeginOffset + indexstart, recvmemory.Length - indexstart);

                Basic.Data.ByteDataChunk cb;
                if (pos == -1) //End of Frag
                {
                    // When there is no marker, the last two bytes of the fragment are excluded
                    // from the payload.
                    cb = new Basic.Data.ByteDataChunk(recvmemory.Buffer,
                        recvmemory.BeginOffset + indexstart,
                        recvmemory.Length - indexstart - 2);
                }
                else
                {
                    // pos is an absolute index into the array, so the offset and indexstart are
                    // subtracted to get a length.
                    cb = new Basic.Data.ByteDataChunk(recvmemory.Buffer,
                        recvmemory.BeginOffset + indexstart,
                        pos - recvmemory.BeginOffset - indexstart);
                }
                SendH264DataForMacros(cb);
            }
        }

        protected override IFrameSource CreateFrameParser()
        {
            byte[] bytePattern = { (byte)'d', (byte)'c', (byte)'H', (byte)'2' };
            byte[] normal = { (byte)'d', (byte)'c', (byte)'H', (byte)'2' };

            return new StreamPacketSource(DataStream, bytePattern, normal
                , Pattern.IncomingBorder.Begin);

        }


        private void SendH264DataForMacros(Basic.Data.ByteDataChunk mc)
        {
            frameChannel.PushData(mc, true, frameValidator);
        }
    }

    internal static class ArchiveTimeHelper
    {

        /// <summary>
        /// This optimization rarely impacts the functioning of the algorithm.
        /// It addresses cases when the user's intended start date of search for
        /// fragments is either in the future or far in the past. To minimize the 
        /// number of requests to the archive, this datetime is converted to the
        /// nearest available fragment.
        /// </summary>
        /// <param name="from">The requested time point the fragments list should start from.</param>
        /// <param name="searchEngine">Represents fragments searching mechanism.</param>
        public static DateTime AlignToArchive(DateTime from, MacroscopFragmentFinder searchEngine)
        {
            var nearestFragment = searchEngine.FindFragments(
                from, DateTime.UtcNow, 1).FirstOrDefault();
            if (nearestFragment == null)
                throw new EndOfArchiveException(string.Format("No fragments from time {0}.", from));
            // A start time before the nearest fragment is moved forward to that fragment's start.
            // For example, 09:00 with a first fragment at 10:15 becomes 10:15.
            if (from < nearestFragment.GetTimestamp())
                return nearestFragment.GetTimestamp();

            // A start time past the end of the fragment falls back to the last minute of that
            // fragment. For example, a fragment from 10:00 to 10:30 with a request at 11:00 gives
            // 10:29. If the fragment spans one minute or less, its start is used instead.
            if (from > nearestFragment.GetMaximumTimestamp())
            {
                if ((nearestFragment.GetMaximumTimestamp() - nearestFragment.GetTimestamp()).TotalMinutes > (1))
                    return nearestFragment.GetMaximumTimestamp().AddMinutes(-1);
                return nearestFragment.GetTimestamp();
            }
            return from;
        }
    }
    internal class SdCardDateParser
    {
        /// <summary>
        /// Parse an sd card date folder name (yyyyMMdd) to DateTime.
        /// </summary>
        /// <param name="stDate">String date</param>
        /// <param name="oDateTime">Out DateTime instance</param>
        public static bool TryParseDateFolder(string stDate, out DateTime oDateTime)
        {
            // Uses the invariant culture, so the result does not depend on the machine's locale. A
            // failed parse is logged and oDateTime is left as default.
            bool Response = DateTime.TryParseExact(stDate, "yyyyMMdd",
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out oDateTime);
            if (!Response)
                Logger.LogInformation("Wrong format of sd card date folder: " + stDate + ".");
            return Response;
        }
        /// <summary>
        /// Takes the last "yyyyMMdd_HHmmss" that is directly followed by ".mp4" anywhere in the
        /// name. For example, "cam_20240101_123000.mp4" gives 12:30:00 on that day.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex
            rexDateTimeInFileName = new System.Text.RegularExpressions.Regex(@".*(?<datetime>\d{8}_\d{6})\.mp4");
        public static bool TryParseFileDateTime(string stDate, out DateTime oDateTime)
        {
            // On failure the out value is DateTime.MinValue.
            oDateTime = DateTime.MinValue;
            var match = rexDateTimeInFileName.Match(stDate);
            if (!match.Success)
                return false;
            var datetime = match.Groups["datetime"].Value;
            // The regex only checks for digits, so an impossible date such as month 13 makes
            // ParseExact throw instead of returning false.
            oDateTime = DateTime.ParseExact(datetime, "yyyyMMdd_HHmmss",
                                System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }
        /// <summary>
        /// Always succeeds and returns the current local time, whatever the input is.
        /// </summary>
        public static bool TryParseFallback(string stDate, out DateTime oDateTime)
        {
            oDateTime = DateTime.Now;
            return true;
        }
    }

}
