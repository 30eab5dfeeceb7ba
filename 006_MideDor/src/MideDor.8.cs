/*
 * Splits an interleaved byte stream into frames, each made of a 0x24 marker, a channel byte, a
 * big-endian 16-bit length and that many bytes, and passes the RTP payloads of subscribed channels
 * to callbacks on the matching subscriber entry. The subscriber entries also hold per-stream
 * state: SequenceNumber keeps the last sequence number seen and IsEnabled keeps whether that
 * packet carried the marker bit, and the next packet is checked against them to detect loss. Text
 * replies and stray bytes between frames are logged and skipped up to the next 0x24. After each
 * buffer load, a prebuilt RTCP receiver report and source description are written to the output
 * stream once the session-timeout interval has passed, as raw bytes or as Base64 text depending on
 * the session. Every read and write takes the lock object passed to the constructor, so other code
 * holding the same object can use the streams in turn.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Web;
using System.Text;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using System.Drawing;
using System.Security.Cryptography;
using System.Threading;
using System.IO.Compression;
using Newtonsoft.Json;
using System.Xml.XPath;
using System.ServiceModel.Discovery;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Net.Security;
using System.Xml.Serialization;
using Basic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using MacroscopSDK;
using Basic.Utils;
using Basic.Utils.ByteOperation;
using Basic.Utils.Network;
using Gardalor.ReportResultCode;
using Basic.Utils.Strings;
using System.CodeDom.Compiler;
using Basic.Security;
using OutgoingPacket3 = OutgoingPacket;
using RtpPacket7 = RtpPacket13;

/// <summary>
/// Keeps no parsing state in fields; the buffer and its positions live in RunReceiveLoop locals, so
/// each call starts with an empty buffer.
/// </summary>
public class RtpInterleavedReader
{
    /// <summary>
    /// Taken around every Read on the input stream and every Write on the output stream; it comes
    /// from the constructor, so it can be the same object other code locks on.
    /// </summary>
    private object lock_variable;
    /// <summary>
    /// Largest count asked of any single Read. A frame length is at most 65535, so after compaction
    /// a whole frame always fits below this mark.
    /// </summary>
    private const int _buf_len = 102400;
    private Stream ConnectionStream;
    private Stream streamOut;
    /// <summary>
    /// Subscribers: PayloadType is compared with the interleaved channel byte and Timestamp with
    /// the RTP payload type, while SequenceNumber and IsEnabled are rewritten by the loop as
    /// continuity state.
    /// </summary>
    private List<OutgoingPacket3> lcmds;
    /// <summary>
    /// Used only for the RTCP send: IsInitialized, SessionTimeout and HasSupport.
    /// </summary>
    private RtspParserBase3 RtspSession4;
    public RtpInterleavedReader(List<OutgoingPacket3> lcmds, RtspParserBase3 logsys, NetworkStream stream, NetworkStream streamOut, object var)
    {
        this.lock_variable = var;
        this.ConnectionStream = (Stream)stream;
        this.streamOut = (Stream)streamOut;
        this.lcmds = lcmds;
        this.RtspSession4 = logsys;
    }
    /// <summary>
    /// Runs until the token is cancelled or a top-level read returns no data, which ends it
    /// quietly; a failed read inside a partial frame or text block throws instead. Cancellation is
    /// checked only between buffer loads, so a blocking Read delays it.
    /// </summary>
    public void RunReceiveLoop(System.Threading.CancellationToken token)
    {
        uint remoteSsrc = 0;
        // Own SSRC varies only with the current second, for example second 7 gives 0xC259CF07.
        uint SSRC = (uint)(0xC259CF00 + DateTime.Now.Second);
        //Заголовок пакета
        byte[] rtcp = new byte[] { 0x24, 0x01, 0x00, 0x34 };
        // Built with remote SSRC 0 because none is known yet; the received value is written into
        // the block before each send.
        byte[] rtcpContent = ReceiverReport2.BuildReceiverReport(remoteSsrc, SSRC, 0, 0, 0, 0, 0, 0);
        byte[] rtcpSDES = SourceDescription.BuildSourceDescription(remoteSsrc, 1, 10, Dns.GetHostName());
        // The order of concatenation fixes the byte offsets written later, so the report must come
        // before the description.
        rtcp = ByteArrayJoiner.Concat2(rtcp, rtcpContent).ToArray();
        rtcp = ByteArrayJoiner.Concat2(rtcp, rtcpSDES).ToArray();

        // Starts as null and is passed by ref so the timer helper can keep its state between
        // buffer loads.
        int? lastTick = null;
        int rtpLen = 0;
        int i = 0;
        bool isRtpPayload;
        ushort curPacket = 0;
        // Allocated at twice _buf_len, but reads only ever fill the first _buf_len bytes.
        byte[] tempBuf = new byte[_buf_len * 2];
        ushort currentFragment = 0;
        bool isFirstFragment = true;
        int dataLen = 0;

        while (!token.IsCancellationRequested)
        {
            // A new load overwrites the buffer from index 0; the inner loop always consumes the
            // previous content or compacts what is left before reading.
            lock (lock_variable) { dataLen = ConnectionStream.Read(tempBuf, 0, _buf_len); }
            // No bytes means the stream has ended; the method returns without error.
            if (dataLen <= 0) return;
            i = 0;
            while (i < dataLen)
            {
                // Four bytes are the least that the branches below inspect: a frame header or the
                // four-byte text signature.
                if ((dataLen - i) < 4)
                {
                    //Если пакета не хватает до минимального - докачивается новая порция данных
                    int tempDataLen = (dataLen - i);
                    // Example: with dataLen 1000 and i 998, the last two bytes move to index 0 and
                    // up to 102398 more are read after them.
                    Buffer.BlockCopy(tempBuf, i, tempBuf, 0, tempDataLen);
                    i = 0;

                    dataLen = tempDataLen;
                    int readLen;
                    lock (lock_variable) { readLen = ConnectionStream.Read(tempBuf, dataLen, (_buf_len - dataLen)); }
                    if (readLen <= 0)
                        throw new Exception("Ошибка чтения из сокета 1");
                    dataLen += readLen;

                    continue;
                }
                // Frame start: i moves past the marker, then reads the channel byte and the two
                // length bytes.
                if (tempBuf[i] == 0x24)
                {
                    i++;
                    byte messageType = tempBuf[i];
                    isRtpPayload = false;
                    // Frames on channels with no subscriber are still skipped by their length but
                    // not parsed.
                    foreach (OutgoingPacket3 cmd in lcmds)
                    {
                        if (cmd.PayloadType == messageType)
                        {
                            isRtpPayload = true;
                            break;
                        }
                    }
                    // Example: length bytes 0x05,0xDC give 1500.
                    rtpLen = (tempBuf[i + 1] << 8 | tempBuf[i + 2]);

                    i += 3;

                    // Moves the partial frame to the buffer start and reads until the whole frame
                    // is present; a failed read here throws because the frame was cut off.
                    while ((dataLen - i) < rtpLen)
                    {
                        int tempDataLen = (dataLen - i);
                        Buffer.BlockCopy(tempBuf, i, tempBuf, 0, tempDataLen);
                        i = 0;
                        dataLen = tempDataLen;
                        int ResultRtLen;
                        lock (lock_variable)
                        {
                            ResultRtLen = ConnectionStream.Read(tempBuf, dataLen, (_buf_len - dataLen));
                        }
                        if (ResultRtLen <= 0)
                            throw new Exception("Ошибка чтения из сокета 2");
                        dataLen += ResultRtLen;
                    }

                    if (isRtpPayload)
                    {
                        RtpPacket7 rtpPack = new RtpPacket7(tempBuf, i, rtpLen);
                        // Updated for every frame on a subscribed channel, even when no subscriber
                        // matches its payload type, and used later for the RTCP block.
                        remoteSsrc = rtpPack.SynchronizationSource;

                        bool isContained = false;
                        foreach (OutgoingPacket3 cmd2 in lcmds)
                        {
                            // Only the first subscriber matching both channel and payload type is
                            // served; every loop below breaks on it.
                            if (cmd2.PayloadType == messageType && cmd2.Timestamp == rtpPack.PayloadType)
                            {
                                isContained = true;
                                break;
                            }
                        }
                        if (isContained)
                        {
                            curPacket = rtpPack.SequenceNumber;
                            foreach (OutgoingPacket3 cmd2 in lcmds)
                            {
                                if (cmd2.PayloadType == messageType && cmd2.Timestamp == rtpPack.PayloadType)
                                {
                                    currentFragment = cmd2.SequenceNumber;
                                    isFirstFragment = cmd2.IsEnabled;
                                    break;
                                }
                            }

                            // Accepts the packet when it directly follows the last one, with
                            // ushort wrap (last 65535 and current 0 give (ushort)(0-65535) = 1),
                            // or when the previous packet had the marker bit, so a gap before a
                            // new unit is tolerated.
                            if (((ushort)(curPacket - currentFragment) == 1) || isFirstFragment)
                            {
                                foreach (OutgoingPacket3 cmd in lcmds)
                                {
                                    if (cmd.PayloadType == messageType && cmd.Timestamp == rtpPack.PayloadType)
                                    {
                                        if (cmd.OnPayloadSent != null)
                                        {
                                            byte[] data = null;
                                            if (cmd.Payload != null)
                                            {
                                                // With Marker set on the subscriber, the prefix goes
                                                // only before the first packet after a marked one;
                                                // without it, every payload gets the prefix.
                                                if (((cmd.Marker && isFirstFragment) || !cmd.Marker))
                                                {
                                                    data = new byte[rtpPack.PayloadLength + cmd.Payload.Length];
                                                    Buffer.BlockCopy(cmd.Payload, 0, data, 0, cmd.Payload.Length);
                                                    Buffer.BlockCopy(rtpPack.Data, rtpPack.PayloadOffset, data, cmd.Payload.Length, rtpPack.PayloadLength);
                                                }
                                                else
                                                {
                                                    data = new byte[rtpPack.PayloadLength];
                                                    Buffer.BlockCopy(rtpPack.Data, rtpPack.PayloadOffset, data, 0, rtpPack.PayloadLength);
                                                }
                                            }
                                            else
                                            {
                                                data = new byte[rtpPack.PayloadLength];
                                                Buffer.BlockCopy(rtpPack.Data, rtpPack.PayloadOffset, data, 0, rtpPack.PayloadLength);
                                            }
                                            // An empty payload without a prefix is not delivered.
                                            if (data != null && data.Length > 0 && cmd.OnPayloadSent != null)
                                                cmd.OnPayloadSent(data, rtpPack.Marker);
                                        }
                                        // OnComplete gets the header extension data only when the
                                        // packet carries an extension.
                                        if (!rtpPack.HasExtension)
                                            break;
                                        cmd.OnComplete(rtpPack.ExtensionData);
                                        break;
                                    }
                                }
                            }
                            else
                                foreach (OutgoingPacket3 cmd in lcmds)
                                {
                                    if (cmd.PayloadType == messageType && cmd.Timestamp == rtpPack.PayloadType)
                                    {
                                        if (cmd.OnPayloadSent != null)
                                            cmd.OnPayloadSent(null, rtpPack.Marker);
                                        if (!rtpPack.HasExtension)
                                            break;
                                        cmd.OnComplete(rtpPack.ExtensionData);
                                        break;
                                    }
                                }
                            // Runs whether or not the packet was delivered, so after a gap the
                            // next consecutive packet is accepted again; IsEnabled becomes true
                            // only when this packet ends a unit.
                            foreach (OutgoingPacket3 cmd in lcmds)
                            {
                                if (cmd.PayloadType == messageType && cmd.Timestamp == rtpPack.PayloadType)
                                {
                                    cmd.SequenceNumber = curPacket;
                                    cmd.IsEnabled = false;
                                    if (!rtpPack.Marker)
                                        break;
                                    cmd.IsEnabled = true;
                                    break;
                                }
                            }
                        }
                    }
                    // Skips the frame body whether or not it was parsed.
                    i = i + rtpLen;
                    continue;

                }
                else if (tempBuf[i] == 0x52 && tempBuf[i + 1] == 0x54 && tempBuf[i + 2] == 0x53 && tempBuf[i + 3] == 0x50)
                {
                    // The four bytes matched above start a text reply; everything up to the next
                    // 0x24 is logged as that reply and skipped. A 0x24 byte inside the text would
                    // cut it short.
                    int indexOfCharFind = ByteSearch.IndexOf2(tempBuf, new byte[] { 0x24 }, i, dataLen - i);
                    if (indexOfCharFind != -1)
                    {
                        Logger.Log("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + Encoding.UTF8.GetString(tempBuf, i, indexOfCharFind - i));
                        i = indexOfCharFind;
                        continue;
                    }

                    bool isRtpByteFound = false;

                    // No 0x24 yet: moves the text to the buffer start and keeps reading until one
                    // arrives; if the text fills _buf_len first, the loop exits and the exception
                    // below ends the method.
                    while (dataLen < _buf_len)
                    {
                        int tempDataLen = (dataLen - i);
                        Buffer.BlockCopy(tempBuf, i, tempBuf, 0, tempDataLen);
                        i = 0;
                        dataLen = tempDataLen;

                        int ResultRtLen;
                        lock (lock_variable)
                        {
                            ResultRtLen = ConnectionStream.Read(tempBuf, dataLen, (_buf_len - dataLen));
                        }
                        if (ResultRtLen <= 0)
                            throw new Exception("Ошибка чтения из сокета 4");
                        dataLen += ResultRtLen;

                        // Each pass searches the whole gathered text again from index 0.
                        indexOfCharFind = ByteSearch.IndexOf2(tempBuf, new byte[] { 0x24 }, i, dataLen - i);
                        if (indexOfCharFind != -1)
                        {
                            Logger.Log("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + Encoding.UTF8.GetString(tempBuf, i, indexOfCharFind - i));
                            i = indexOfCharFind;
                            isRtpByteFound = true;
                            break;

                        }
                    }
                    if (!isRtpByteFound)
                        throw new Exception("Не найден следующий RTP-пакет.");
                }
                else
                {
                    // Other bytes are logged as stray data and skipped to the next 0x24; unlike
                    // the text branch, no further read is tried, so a chunk with no 0x24 throws.
                    int indexOfCharFind = ByteSearch.IndexOf2(tempBuf, new byte[] { 0x24 }, i, (dataLen - i));
                    if (indexOfCharFind != -1)
                    {
                        Logger.Log("Перед rtp-пакетом пришли данные." + Environment.NewLine + "Данные: " + Encoding.UTF8.GetString(tempBuf, i, indexOfCharFind - i));
                        i = indexOfCharFind;
                        continue;
                    }
                    throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                }
            }

            // Checked once per buffer load after the chunk is consumed, so sends also wait on
            // incoming data; SessionTimeout is multiplied by 1000 before being passed as the
            // interval.
            if (RtspSession4.IsInitialized && IntervalTimer.HasTimedOut(ref lastTick, (double)(RtspSession4.SessionTimeout * 1000), false))
            {
                // Writes remoteSsrc big-endian into two fixed four-byte slots, for example
                // 0x11223344 gives 0x11,0x22,0x33,0x44. The offsets rely on the 4-byte header and
                // the layout the two builders return.
                rtcp[8] = (byte)((remoteSsrc & 0xff000000) >> 24);
                rtcp[9] = (byte)((remoteSsrc & 0x00ff0000) >> 16);
                rtcp[10] = (byte)((remoteSsrc & 0x0000ff00) >> 8);
                rtcp[11] = (byte)(remoteSsrc & 0x000000ff);
                rtcp[40] = (byte)((remoteSsrc & 0xff000000) >> 24);
                rtcp[41] = (byte)((remoteSsrc & 0x00ff0000) >> 16);
                rtcp[42] = (byte)((remoteSsrc & 0x0000ff00) >> 8);
                rtcp[43] = (byte)(remoteSsrc & 0x000000ff);

                // The Base64 form is built on every send, even when the raw bytes are the ones
                // written.
                byte[] sendRTCPByteBase64 = Encoding.UTF8.GetBytes(Convert.ToBase64String(rtcp));
                try
                {
                    lock (lock_variable)
                    {
                        // A null input stream ends the method without sending.
                        if (ConnectionStream == null)
                            return;
                    }
                    // HasSupport selects Base64 text of the whole block, header included, over the
                    // raw bytes.
                    if (RtspSession4.HasSupport)
                    {
                        lock (lock_variable)
                        {
                            streamOut.Write(sendRTCPByteBase64, 0, sendRTCPByteBase64.Length);
                        }
                    }
                    else
                    {
                        lock (lock_variable)
                        {
                            streamOut.Write(rtcp, 0, rtcp.Length);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Send failures are only logged, and reading goes on.
                    Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                }
            }
        }
        // Reached only once the token is cancelled.
        if (dataLen <= 0)
            throw new Exception("Ошибка чтения из сокета 3");
    }
}
