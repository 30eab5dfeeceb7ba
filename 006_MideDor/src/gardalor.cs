/*
 * Two cooperating pieces are here. MotionAlarmSource polls a camera's alarm CGI page over HTTP
 * about once a second and turns the motion areas listed for stream 0 into motion and no-motion
 * events from its HTTP stream base. InterleavedRtpReceiver reads '$'-framed packets from an
 * RTSP-over-TCP stream and checks RTP sequence continuity for each subscribed channel. It hands
 * payloads, or null on a gap, to StreamChunk callbacks, and it updates each subscription's
 * SequenceNumber and IsEnabled as it goes. Between reads it can send an RTCP report or an RTSP
 * GET_PARAMETER request, depending on Session flags.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Text;
using System.Threading;
using System.Windows;
// Joins: the alarm source's base is the built HTTP stream base (HttpStreamProvider5.cs is its other
// version, whose ConnectToServer/Reset are its OpenStream/ClearSources); its field parser is TextParser. The interleaved
// reader below is CameraStreaming.InterleavedRtpReader's other version: its channels, session state, receiver report.
using HttpStreamProvider5 = HttpStreamProvider;
using Tools = TextParser;
using StreamChunk = CameraStreaming.StreamChannel;
using RtspWorker = RtspSessionState4;
using RtspManager = IndexPacket2;

public class MotionAlarmSource : HttpStreamProvider5
{
    /// <summary>
    /// Holds the concatenated area names from the last rebuild; the Contains test is a substring
    /// match, so an area whose name lies inside another stored name counts as present. It must be
    /// non-null before PlaybackLoop runs, as ClearSources leaves it.
    /// </summary>
    private string detect;
    private string[] settings;
    /// <summary>
    /// Set when the area set is rebuilt and cleared by PlaybackLoop after it raises
    /// OnNoMotionDetected, so that event fires at most once per rebuild.
    /// </summary>
    private bool resetflag;
    /// <summary>
    /// A single rectangle at the origin with width and height 1, passed on every motion event.
    /// </summary>
    private Rect[] ContextRects = { new Rect(0,0,1,1) };
    /// <summary>
    /// The stream number that a group's fourth line must name as "Stream=" + this value to be
    /// counted.
    /// </summary>
    string bezKoeffSkorosti = "0";

    /// <summary>
    /// Divides by BoundingBox.MinY and rounds to two decimals, e.g. 50 / 200 gives 0.25; a zero
    /// MinY yields infinity or NaN under double arithmetic.
    /// </summary>
    public double ScaleToPercent(double value)
    {
        return Math.Round(value / BoundingBox.MinY, 2);
    }
    /// <summary>
    /// Divides by MaxY minus 99, so a MaxY of 199 makes the divisor 100 and 37 becomes 0.37.
    /// </summary>
    public double ScaleToAdjustedPercent(double value)
    {
        return Math.Round(value / (BoundingBox.MaxY - 99d), 2);
    }

    public MotionAlarmSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        hostAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // Port 80 is used when the address has no port part; a non-numeric port makes int.Parse
        // throw FormatException.
        _port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        alarmPath = "/cgi-bin/param.cgi?action=alarm";
        alarmUrl = "http://" + hostAddress + ":" + _port + alarmPath;
        resetflag = false;
    }
    /// <summary>
    /// Empties the area list so the next poll treats every area as new.
    /// </summary>
    protected override void ClearSources()
    {
        detect = "";
        settings = null;
        base.ClearSources();
    }
    /// <summary>
    /// Fetches the alarm page and reads it as groups of five lines, ignoring the last line. no_chng
    /// starts true, drops to false for each matching area already in detect, and returns to true on
    /// the first new area, which also clears detect and sets resetflag. With detect "A1": areas A1
    /// then B2 return true and leave detect "B2"; A1 alone returns false and leaves detect
    /// unchanged; no matching group returns true.
    /// </summary>
    private bool MDAreasChanged()
    {
        string[] splited = CameraHttpClient3.GetLines(Credentials2, alarmUrl);
        // With 11 lines, (11 - 1) % 5 is 0, giving two groups at indexes 0 and 5; with 12 lines
        // the check throws.
        if ((splited.Length - 1) % 5 != 0)
        {
            throw (new Exception("Количество настроек детектора не кратно 5"));
        }
        bool no_chng = true;
        bool first = true;
        for (int i = 0; i < splited.Length - 1; i += 5)
            {
            // Only groups whose second line mentions "md" and whose fourth line names the
            // configured stream are considered.
            if (splited[i+1].Contains("md") && splited[i+3].Contains("Stream=" + bezKoeffSkorosti)) // так не будет работать если camid=1
             {
                // The area name is the space-delimited text after "ALARM:" on the group's first
                // line.
                string area = Tools.GetFieldValue(splited[i], "ALARM:", new char[] { ' ' }, new char[] { ' ' });
                if (!detect.Contains(area)) // если в данной области нет детекта, то надо проработать весь цикл, т.к. нужно найти все области для текущего потока
                {
                    // Only the first new area in a poll clears the stored list; later new areas in
                    // the same poll are appended to it.
                    if (first)
                    {
                        detect = "";
                        first = false;
                        resetflag = true;
                        no_chng = true;
                    }
                    detect += area;
                }
                else
                {
                    no_chng = false;
                }
             }
        }
        return no_chng;
    }

    /// <summary>
    /// Polls until cancellation; cancellation is checked only at the top of each pass, so stopping
    /// can take up to one wait plus one HTTP request.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken ct)
    {
        // The result of this first poll is overwritten by the first loop pass; the call primes
        // detect and resetflag.
        bool md = MDAreasChanged();
        while (!ct.IsCancellationRequested)
        {
            md = MDAreasChanged();
            if (md)
            {
                OnMotionDetected(ContextRects);
            }
            else
            {
                // A false result raises OnNoMotionDetected only once per rebuild, since the flag
                // is consumed here.
                if (resetflag)
                {
                    resetflag = false;
                    OnNoMotionDetected();
                }
            }
            ThreadHelper.Wait(1000);
        }
    }
}
/// <summary>
/// Demultiplexes an RTSP TCP-interleaved stream into per-channel payload callbacks and keeps the
/// session alive.
/// </summary>
public class InterleavedRtpReceiver
    {
        /// <summary>
        /// Every read asks for at most ReadBufferSize - readed bytes at index readed, so data stays
        /// within this many bytes; a frame payload is at most 65535 bytes, so after compaction it
        /// always fits.
        /// </summary>
        protected const int ReadBufferSize = 102400;
        /// <summary>
        /// InputStream is read for media and also receives GET_PARAMETER requests; OutputStream
        /// receives only RTCP reports.
        /// </summary>
        protected Stream InputStream, OutputStream;
        /// <summary>
        /// Each entry is matched by PayloadType against the interleaved channel and by Timestamp
        /// against the RTP payload type; its SequenceNumber and IsEnabled are rewritten per packet.
        /// </summary>
        protected List<StreamChunk> Subscriptions;
        protected RtspWorker Session;
        public InterleavedRtpReceiver(Stream mstream, Stream nstream_manage_, List<StreamChunk> rtspFrames_, RtspWorker worker_)
        {
            InputStream = mstream;
            OutputStream = nstream_manage_;
            Subscriptions = rtspFrames_;
            Session = worker_;
        }
        /// <summary>
        /// Runs until the stream ends, which throws, or until cancellation is seen after a read
        /// that returned data, which returns normally. Frames are parsed in place in one buffer:
        /// when a header or payload is incomplete, the unread tail is moved to index 0 and more is
        /// read after it.
        /// </summary>
        public void ReceiveFrames(CancellationToken ct)
        {
            uint RTP_Timestamp = 0;
            byte[] RTCP_payload = { 0x24, 0x01, 0x00, 0x34 };
            // The SSRC varies with the current second, from 0 to 59 added to the base value.
            uint ssrc = unchecked((uint)(0xC259CF00 + DateTime.Now.Second));
            byte[] RTCP_pls_rpt = RtspManager.CreateIndexBytes(RTP_Timestamp, ssrc, 0, 0, 0, 0, 0, 0);
            byte[] descr = TextPacket.CreateTextBytes(RTP_Timestamp, 1, 10, Dns.GetHostName());
            // The report is assembled once as the fixed four-byte prefix, the CreateIndexBytes
            // block and the host-name description; only bytes 8-11 and 40-43 are patched later.
            RTCP_payload = ByteArrayJoiner.Concat2(RTCP_payload, RTCP_pls_rpt).ToArray();
            RTCP_payload = ByteArrayJoiner.Concat2(RTCP_payload, descr).ToArray();
            /* Сборка порядкового номера пакета */
            uint Seq = 0;
            int read_offset = 0; // Начиная с какого байта расшифровываем RTP/RTCP Pack
            ushort cured_RTP_Seq = 0; // Последний номер RTP пакета
            ushort last_RTP_Seq = 0; // Номер предыдущего RTP пакета потока
            byte[] nrbuffer = new byte[204800];
            ushort diff_sequence = 0; // Разница в порядке следования последних пакетов
            bool first_Time = true; // В первый раз мы считываем номер пакета?
            /* Сборка порядкового номер пакета */
            uint ltmsp = 0; // Последний считанный timestamp
            int? nltime = null;
            int readed;
            while ((readed = InputStream.Read(nrbuffer, 0, ReadBufferSize)) > 0 && !ct.IsCancellationRequested)
            {
                read_offset = 0;
                while (read_offset < readed)
                {
                    // Four bytes are needed before parsing: '$', the channel byte and the two
                    // length bytes, or the four letters of "RTSP".
                    if (readed - read_offset < 4)
                    {
                        int offset = readed - read_offset;
                        Buffer.BlockCopy(nrbuffer, read_offset, nrbuffer, 0, offset);
                        read_offset = 0;
                        readed = offset;
                        int length = InputStream.Read(nrbuffer, readed, ReadBufferSize - readed);
                        if (length > 0)
                            readed += length;
                        else
                            throw new Exception("Ошибка чтения из сокета 1");
                        continue;
                    }
                    if ((nrbuffer[read_offset] == '$')) //если 0x24, то TCP-пакет
                    {
                        read_offset++;
                        byte channelID = nrbuffer[read_offset];
                        bool found = false;
                        // found only says some subscription uses this channel; delivery later also
                        // requires the RTP payload type to match.
                        for (int i = 0; i < Subscriptions.Count; i++)
                            if (Subscriptions[i].PayloadType == channelID)
                                found = true;
                        // The length is big-endian, e.g. bytes 0x05 0xDC give 1500.
                        int payload_C = (nrbuffer[read_offset + 1] << 8) | nrbuffer[read_offset + 2]; //длина полезной нагрузки 
                        read_offset = read_offset + 3;
                        // Refills until the whole payload is buffered; a zero-byte read throws, so
                        // a partial frame is never parsed.
                        while ((readed - read_offset) < payload_C)
                        {
                            int offset = readed - read_offset;
                            Buffer.BlockCopy(nrbuffer, read_offset, nrbuffer, 0, offset);
                            read_offset = 0;
                            readed = offset;
                            int length = InputStream.Read(nrbuffer, readed, ReadBufferSize - readed);
                            if (length > 0)
                                readed += length;
                            else
                                throw new Exception("Ошибка чтения из сокета 2");
                        }
                        if (found)
                        {
                            RtpPacket6 rtpPacket = new RtpPacket6(nrbuffer, read_offset, payload_C);
                            // Seq keeps the SSRC of the last subscribed packet and is written into
                            // the RTCP report.
                            Seq = rtpPacket.Ssrc;
                            if (Session.HasMetadata)
                            {
                                // When the timestamp changes, the first video packet with the new
                                // timestamp gets Marker forced on, so the marker here flags the
                                // first packet of a new frame; ltmsp advances only on video
                                // packets.
                                if (ltmsp == 0)
                                    ltmsp = rtpPacket.Timestamp;
                                else if (ltmsp != rtpPacket.Timestamp) //смена времени = смена кадра
                                {
                                    if (Session.VideoPayloadType == rtpPacket.PayloadType)
                                    {
                                        rtpPacket.Marker = true;
                                        ltmsp = rtpPacket.Timestamp;
                                    }
                                }
                            }
                            // A packet on a subscribed channel whose payload type matches no
                            // subscription is dropped without changing sequence state.
                            bool onDevice = false;
                            foreach (StreamChunk rtspFrame_ in Subscriptions)
                                if (rtspFrame_.PayloadType == channelID && rtspFrame_.Timestamp == rtpPacket.PayloadType)
                                {
                                    onDevice = true;
                                    break;
                                }
                            if (onDevice) //Если отправитель потока известен
                            {
                                cured_RTP_Seq = rtpPacket.SequenceNumber;
                                foreach (StreamChunk rtspFrame_ in Subscriptions)
                                {
                                    if (rtspFrame_.PayloadType == channelID && rtspFrame_.Timestamp == rtpPacket.PayloadType)
                                    {
                                        last_RTP_Seq = rtspFrame_.SequenceNumber;
                                        // IsEnabled was set by the previous packet on this
                                        // subscription if that packet carried a marker.
                                        first_Time = rtspFrame_.IsEnabled;
                                        break;
                                    }
                                }
                                // Unchecked 16-bit subtraction handles wraparound: last 65535 and
                                // current 0 give 1.
                                diff_sequence = unchecked((ushort)(cured_RTP_Seq - last_RTP_Seq));
                                // A gap is tolerated only right after a marker packet; e.g. 10
                                // then 12 gives 2 and counts as loss unless 10 had the marker.
                                if ((diff_sequence == 1) || first_Time)
                                {
                                    foreach (StreamChunk rtspFrame_ in Subscriptions)
                                    {
                                        if (rtspFrame_.PayloadType == channelID && rtspFrame_.Timestamp == rtpPacket.PayloadType)
                                        {
                                            byte[] pl_data = null;
                                            // The subscription's Data prefix is prepended to every
                                            // payload, or for key-frame subscriptions only to the
                                            // first packet after a marker; a 4-byte prefix and a
                                            // 100-byte payload give 104 bytes.
                                            if (rtspFrame_.Data != null && ((rtspFrame_.IsKeyFrame && first_Time) || !rtspFrame_.IsKeyFrame))
                                            {
                                                pl_data = new byte[rtpPacket.PayloadLength + rtspFrame_.Data.Length];
                                                Buffer.BlockCopy(rtspFrame_.Data, 0, pl_data, 0, rtspFrame_.Data.Length);
                                                Buffer.BlockCopy(rtpPacket.Data, rtpPacket.PayloadOffset, pl_data, rtspFrame_.Data.Length, rtpPacket.PayloadLength);
                                            }
                                            else
                                            {
                                                pl_data = new byte[rtpPacket.PayloadLength];
                                                Buffer.BlockCopy(rtpPacket.Data, rtpPacket.PayloadOffset, pl_data, 0, rtpPacket.PayloadLength);
                                            }
                                            // Empty payloads are not delivered.
                                            if (pl_data != null)
                                                if (pl_data.Length > 0)
                                                    if (rtspFrame_.OnData != null)
                                                        rtspFrame_.OnData(pl_data, rtpPacket.Marker);
                                            if (rtpPacket.HasExtension)
                                            {
                                                rtspFrame_.OnMetadata(rtpPacket.ssfChanelID);
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // On a sequence gap the subscriber receives null data with the
                                    // packet's marker flag, and metadata is still forwarded.
                                    foreach (StreamChunk rtspFrame_ in Subscriptions)
                                        if (rtspFrame_.PayloadType == channelID && rtspFrame_.Timestamp == rtpPacket.PayloadType)
                                        {
                                            if (rtspFrame_.OnData != null)
                                                rtspFrame_.OnData(null, rtpPacket.Marker); // отдаем нулевой список байт
                                            if (rtpPacket.HasExtension)
                                            {
                                                rtspFrame_.OnMetadata(rtpPacket.ssfChanelID);
                                            }
                                            break;
                                        }
                                }
                                foreach (StreamChunk rtspFrame_ in Subscriptions)
                                    if (rtspFrame_.PayloadType == channelID && rtspFrame_.Timestamp == rtpPacket.PayloadType)
                                    {
                                        // Runs for both outcomes, so after a gap the next packet
                                        // is compared to this one; IsEnabled ends true only when
                                        // this packet had a marker.
                                        rtspFrame_.SequenceNumber = cured_RTP_Seq;
                                        rtspFrame_.IsEnabled = false;
                                        if (!rtpPacket.Marker)
                                            break;
                                        else
                                            rtspFrame_.IsEnabled = true;
                                        break;
                                    }
                            }
                        }
                        // Payloads of channels with no subscription are skipped by their length
                        // here.
                        read_offset = read_offset + payload_C;
                    }
                    else if (nrbuffer[read_offset] == 'R' && nrbuffer[read_offset + 1] == 'T' && nrbuffer[read_offset + 2] == 'S' && nrbuffer[read_offset + 3] == 'P')
                    {
                        // An interleaved RTSP text reply is skipped by jumping to the next '$' in
                        // the buffer.
                        int offset = ByteSearch.IndexOf2(nrbuffer, new byte[] { (byte)'$' }, read_offset, readed - read_offset);
                        if (offset != -1)
                        {
                            read_offset = offset;
                        }
                        else // выполняем чтения до тех пор пока не найдем начала очередного пакета.
                        {
                            bool found = false;
                            while (true)
                            {
                                // Nothing is kept: the buffer restarts at index 0 with fresh data,
                                // dropping the unscanned text, and reading repeats until a '$'
                                // appears or a zero-byte read throws.
                                int offset_ = 0;
                                Buffer.BlockCopy(nrbuffer, read_offset, nrbuffer, 0, offset_);
                                read_offset = 0;
                                readed = offset_;
                                int length = InputStream.Read(nrbuffer, readed, ReadBufferSize - readed);
                                if (length > 0)
                                    readed += length;
                                else
                                    throw new Exception("Ошибка чтения из сокета 4");
                                offset = ByteSearch.IndexOf2(nrbuffer, new byte[] { (byte)'$' }, read_offset, readed - read_offset);
                                if (offset != -1)
                                {
                                    read_offset = offset;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                                throw new Exception("Не найден следующий RTP-пакет.");
                        }
                    }
                    else
                    {
                        // An unexpected byte makes the reader resynchronise on the next '$' in the
                        // buffer; if none is buffered it throws instead of reading more.
                        int offset = ByteSearch.IndexOf2(nrbuffer, new byte[] { (byte)'$' }, read_offset, readed - read_offset);
                        if (offset != -1)
                        {
                            read_offset = offset;
                        }
                        else
                        {
                            int start = (read_offset - 100 >= 0) ? read_offset - 100 : read_offset;
                            int count = (start + 200 <= nrbuffer.Length) ? 200 : nrbuffer.Length - start;
                            string a = System.Text.Encoding.ASCII.GetString(nrbuffer, start, count);
                            throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                        }
                    }
                    if (read_offset >= readed)
                        break;
                }
                if (Session.IsRtcpEnabled)
                {
                    // The timeout is checked only after a read returns, so a keepalive cannot go
                    // out while Read is blocked.
                    if (IntervalTimer.HasTimedOut(ref nltime, (((double)Session.TimeoutSeconds) * 1000), false))
                    {
                        if (Session.UseRtcp)
                        {
                            // The SSRC is written big-endian at both offsets, e.g. 0x01020304
                            // becomes 01 02 03 04.
                            RTCP_payload[8] = (byte)(Seq >> 24);
                            RTCP_payload[9] = (byte)((Seq & 0x00FF0000) >> 16);
                            RTCP_payload[10] = (byte)((Seq & 0x0000FF00) >> 8);
                            RTCP_payload[11] = (byte)((Seq & 0x000000FF));
                            RTCP_payload[40] = (byte)(Seq >> 24);
                            RTCP_payload[41] = (byte)((Seq & 0x00FF0000) >> 16);
                            RTCP_payload[42] = (byte)((Seq & 0x0000FF00) >> 8);
                            RTCP_payload[43] = (byte)((Seq & 0x000000FF));
                            // With audio the report is sent as UTF-8 Base64 text; otherwise the
                            // raw bytes are written.
                            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(Convert.ToBase64String(RTCP_payload));
                            try
                            {
                                if (InputStream == null)
                                    return;
                                if (Session.HasAudio)
                                {
                                    OutputStream.Write(buffer, 0, buffer.Length);
                                }
                                else
                                {
                                    OutputStream.Write(RTCP_payload, 0, RTCP_payload.Length);
                                }
                            }
                            catch (Exception e)
                            {
                                // Send failures are only logged, so receiving continues.
                                Logger.WriteExceptionInfo(e, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                            }
                        }
                        else
                        {
                            // ChannelStep is post-incremented, giving each request the next CSeq
                            // number.
                            String request = String.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n",
                            Session.ContentBase, Session.ChannelStep++, Session.SessionId, Session.Authorization);
                            byte[] buffer = Encoding.ASCII.GetBytes(request);
                            try
                            {
                                if (InputStream == null)
                                    return;
                                InputStream.Write(buffer, 0, buffer.Length);
                            }
                            catch (Exception e)
                            {
                                Logger.WriteExceptionInfo(e, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                            }
                        }
                    }
                }
            }
            /* Ошибка чтения из сокета */
            if (readed <= 0)
            {
                // A zero-byte read ends the outer loop with readed at 0, so end of stream is
                // reported as an exception.
                throw new Exception("Ошибка чтения из сокета 3");
            }
        }
    }
