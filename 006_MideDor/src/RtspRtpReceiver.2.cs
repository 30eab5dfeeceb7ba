/*
 * Reads RTP media from an RTSP session whose data and control arrive as interleaved streams, and
 * hands payloads to the per-stream callbacks of the matching RtpStreamInfo entries. Initialize
 * copies the streams, settings and authentication type from an RtspConnection; ReceiveLoop then
 * repeats until stopped: optional keep-alives, draining RTCP, discarding pending RTSP bytes, and
 * reading and dispatching one RTP packet. Per-channel statistics are created from the first packet
 * on each interleaved channel and updated from sender reports. SendKeepAlive sends a GET_PARAMETER
 * on a randomized schedule, either on the RTSP socket or as a base64 POST over a fresh HTTP tunnel
 * connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Basic.Data;
using Basic.Protocols.RtspRtp;

class RtspRtpReceiver : RtpReceiverBase
{
    /// <summary>
    /// Fills the fields only when the connection is an RtspConnection; for any other type they stay
    /// unset, and ReceiveLoop, which reads _settings first, cannot run on them.
    /// </summary>
    public override void Initialize(ConnectionBase b)
    {
        RtspConnection c = b as RtspConnection;
        if (c != null)
        {
            _settings = c.GetSettings();
            _localEndPoint = _settings.LocalEndPoint;
            _rtpStream =
                (InterleavedStream)((ConnectionBase)c).GetDataStream();
            _rtcpStream = (InterleavedStream)c.GetControlStream();
            _streams = c.GetStreams();
            _authenticationType = c.GetAuthenticationType();
            _rtspStream = (NetworkStream)c.GetRtspStream();
        }
    }

    public override void ReceiveLoop()
    {
        // Caps the sequence-break warnings at 10 per loop run; rtcpEventCounter caps the
        // extension-length warnings the same way.
        var eventCounter = 0;
        var rtcpEventCounter = 0;
        // A bitrate of 0 falls back to 500, so the threshold becomes 0.05 * 500 * 1024 / 8 = 3200.
        int bitrate = _settings.Bitrate == 0 ? 500 : _settings.Bitrate;
        _bufferThreshold = (0.05) * bitrate * 1024 / 8;
        _maxDelay = 2500;
        // Integer arithmetic: a SessionTimeout of 60 gives 60 / 2 * 1000 = 30000 for the first
        // keep-alive interval.
        _keepAliveInterval = _settings.SessionTimeout / 2 * 1000;
        _bufferingEnabled = !_settings.NoBuffering;
        // One 100 KB buffer is shared by RTCP reads, RTSP draining and RTP reads, so the data from
        // each read is only valid until the next one.
        var buf = new byte[100 * 1024];

        var rtp = new RtpPacket3();
        // Both chunks are views over buf that are repositioned for every packet rather than
        // copied.
        var rtpPacket = new ByteDataChunk(buf, 0, 0);
        var rtpExtension = new ByteDataChunk(buf, 0, 0);

        while (!_stopRequested)
        {
            if (_settings.KeepAliveEnabled)
            {
                // The receiver report goes out on every iteration, while SendKeepAlive limits
                // itself with its own timer.
                base.SendReceiverReport(_rtcpStream);
                SendKeepAlive();
            }

            while (_rtcpStream.HasData())
            {
                // Each read may hold several compound RTCP packets, so they are parsed back to
                // back until the memory stream is exhausted.
                int z = _rtcpStream.Read(buf, 0, buf.Length);
                try
                {
                    using (var ms = new MemoryStream(buf, 0, z))
                    {
                        while (ms.Position < ms.Length)
                        {
                            var rtcp = RtcpPacket.Read(ms);
                            var d = rtcp as SenderReport;
                            if (d != null)
                            {
                                // Sender reports are matched to channel statistics by SSRC, not by
                                // channel; a report with an unknown SSRC is ignored.
                                var statistics = _channelStatistics.Values.FirstOrDefault(
                                    w => w.GetSsrc() == d.Ssrc);
                                if (statistics != null)
                                    statistics.ApplySenderReport(
                                        d.NtpTimestamp, d.RtpTimestamp, d.PacketCount);
                            }
                            else if (rtcp is RtcpByePacket)
                            {
                                Logger.Warning(
                                    "Камера завершает соединение согласно RTCP");
                                // A BYE ends ReceiveLoop entirely, without reading any further
                                // RTP.
                                return;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // A parse error drops whatever remains of that RTCP read, but the loop carries
                    // on.
                    Logger.Error(exc, "Ошибка при парсинге RTCP");
                }
            }

            // Bytes waiting on the RTSP socket, such as replies to the keep-alive requests, are
            // read into buf and discarded.
            while ((_rtspStream).DataAvailable) {
                _rtspStream.Read(buf,0,buf.Length);
            }

            int len = _rtpStream.Read(buf, 0, buf.Length);
            if (len <= 0)
                throw new EndOfStreamException("Достигнут конец потока при получении данных по RTP");

            int offset = 0;

            // The fixed header is parsed before the length is known to suffice; the version and
            // length check below rejects the packet otherwise.
            rtp.Parse(buf, offset, RtpPacket3.StandardHeader);

            if (rtp.Version == 2 && (len >= rtp.HeaderLength))
            {
                offset += rtp.HeaderLength;

                // The interleaved channel of the last read selects both the statistics entry and
                // the streams to dispatch to.
                int j0 = _rtpStream.GetChannel();

                RtpChannelStatistics channelStatistics = null;

                if (!_channelStatistics.ContainsKey(j0))
                {
                    // A channel's statistics are bound to the SSRC of the first packet seen on it.
                    channelStatistics = new RtpChannelStatistics(rtp.Ssrc);
                    _channelStatistics.Add(j0, channelStatistics);
                }
                else
                {
                    channelStatistics = _channelStatistics[j0];
                }

                int c;
                // When the payload type has no configured clock rate, c is 0, so no statistics are
                // registered and the timestamp passed on below is 0.
                if (_settings.ClockRates.TryGetValue((int)rtp.PayloadType, out c))
                    channelStatistics.RegisterPacket(rtp.SequenceNumber, rtp.Timestamp, c, true);

                foreach (var stream in _streams)
                {
                    if (stream.Channel == j0)
                    {
                        bool add = false;

                        // Sequence numbers are tracked per stream and per payload type; the first
                        // packet of a type only records its number and sets add.
                        if (stream.LastSequenceNumbers.ContainsKey((int)rtp.PayloadType))
                        {
                            if (IsSequenceBroken(rtp, stream))
                            {
                                // A null chunk tells the consumer that data was lost before the
                                // packet that follows.
                                if (stream.PayloadType == rtp.PayloadType && stream.DataReceived != null)
                                    stream.DataReceived(null, false, 0);

                                if (eventCounter < 10)
                                {
                                    Logger.Warning(
                                        string.Format(
                                            "Нарушение последовательности в RTP, тип нагрузки {0}, предыдущее значение {1}, текущее значение {2}",
                                            rtp.PayloadType,
                                            stream.LastSequenceNumbers[(int)rtp.PayloadType],
                                            rtp.SequenceNumber));
                                    // OnSequenceBroken is raised only for the first 10 breaks,
                                    // together with the warnings.
                                    OnSequenceBroken();
                                    eventCounter++;
                                }
                            }

                            stream.LastSequenceNumbers[(int)rtp.PayloadType] =
                                (int)rtp.SequenceNumber;
                        }
                        else
                        {
                            add = true;
                            stream.LastSequenceNumbers.Add(
                                (int)rtp.PayloadType, (int)rtp.SequenceNumber);
                        }

                        if (stream.PayloadType ==
                            rtp.PayloadType)
                        {
                            int codecOffset = 0;
                            int codecLength = 0;

                            if (rtp.HasExtension)
                            {
                                // The extension header's length field counts 32-bit words,
                                // big-endian, at bytes 2 and 3; for example 0x0001 gives 4 bytes,
                                // plus the 4-byte extension header for codecOffset = 8.
                                codecLength = (buf[offset + 2] << 8 | buf[offset + 3]) * 4;

                                if (codecLength < 0)
                                {
                                    if(rtcpEventCounter < 10)
                                    {
                                        Logger.Warning(
                                            string.Format(
                                            "Отрицательный размер расширенного заголовка в RTP {0}", codecLength));
                                        rtcpEventCounter++;
                                    }
                                    // continue moves on to the next stream in _streams, not to the
                                    // next packet.
                                    continue;
                                }

                                codecOffset = codecLength + 4;

                                rtpExtension.BeginOffset = offset;
                                rtpExtension.Length = codecLength + 4;
                            }

                            // Example: len 1400 with a 12-byte header and that extension gives
                            // 1400 - 12 - 8 = 1380 payload bytes.
                            int count = len - rtp.HeaderLength - codecOffset;

                            if (rtp.HasPadding)
                                count -= buf[offset + codecOffset + count - 1];

                            if (count <= 0)
                            {
                                Logger.Warning(
                                    "Некорректный размер полезной нагрузки в RTP, камера шлет неверные данные");
                                continue;
                            }

                            if (stream.PayloadPrefix != null)
                            {
                                // With PrefixOnlyFirst the prefix goes only on the first packet of
                                // a payload type for this stream; otherwise it goes on every
                                // packet.
                                if ((stream.PrefixOnlyFirst & add) || !stream.PrefixOnlyFirst)
                                {
                                    int userDataOfs = offset + codecOffset;
                                    // The prefix is written into buf just before the payload, over
                                    // the tail of the header or extension, so prefix and payload
                                    // form one contiguous chunk without a copy.
                                    int fixOffset = userDataOfs - stream.PayloadPrefix.Length;

                                    Buffer.BlockCopy(stream.PayloadPrefix, 0, buf, fixOffset,
                                        stream.PayloadPrefix.Length);

                                    rtpPacket.BeginOffset = fixOffset;
                                    rtpPacket.Length = count + stream.PayloadPrefix.Length;
                                }
                                else
                                {
                                    rtpPacket.BeginOffset = offset + codecOffset;
                                    rtpPacket.Length = count;
                                }
                            }
                            else
                            {
                                rtpPacket.BeginOffset = offset + codecOffset;
                                rtpPacket.Length = count;
                            }

                            if (codecLength != 0 && stream.ExtensionReceived != null)
                            {
                                stream.ExtensionReceived(rtpExtension);
                            }

                            // A stream without a DataReceived handler stops dispatching this
                            // packet, though the extension callback above has already run.
                            if (stream.DataReceived == null)
                                break;

                            // Elapsed time advances only on marker packets, by the RTP timestamp
                            // delta since the previous marker.
                            if (rtp.Marker && c != 0)
                            {
                                if (stream.LastTimestamp.HasValue)
                                    stream.ElapsedTicks +=
                                        rtp.Timestamp - stream.LastTimestamp.Value;

                                stream.LastTimestamp = rtp.Timestamp;
                            }

                            stream.DataReceived(rtpPacket, rtp.Marker,
                                c != 0 ? (double)(stream.ElapsedTicks * 1000) / c : 0);
                            // Each packet is delivered to at most one stream: the first one on
                            // this channel with a matching payload type.
                            break;
                        }
                    }
                }
            }
        }
    }

    protected void SendKeepAlive()
    {
        if (_settings.KeepAliveSuppressed)
            return;

        if (!_settings.GetParameterSupported)
            return;

        // Returns early until the current keep-alive interval has passed since _lastKeepAlive.
        if (!TimeoutChecker.IsElapsed(ref _lastKeepAlive,
            _keepAliveInterval, false))
            return;

        var header = string.Empty;

        if (_authenticationType != Rtsp.AuthenticationType.None)
        {
            header = "Authorization: ";

            if (_authenticationType == Rtsp.AuthenticationType.Basic)
                header +=
                    "Basic " + AuthHeaderBuilder.BuildBasic(
                        _settings.UserName,
                        _settings.Password);
            else if (_authenticationType == Rtsp.AuthenticationType.Digest)
                header +=
                    "Digest " + AuthHeaderBuilder.BuildDigest(
                        _settings.UserName,
                        _settings.Password,
                        _settings.DigestState.Realm,
                        _settings.DigestState.Nonce,
                        "GET_PARAMETER",
                        _settings.DigestState.Uri,
                        _settings.DigestState.Opaque);
            else if (_authenticationType == Rtsp.AuthenticationType.NTLM)
                header +=
                    "Digest " + AuthHeaderBuilder.BuildDigestWithQop(
                        _settings.UserName,
                        _settings.Password,
                        _settings.DigestState.Realm,
                        _settings.DigestState.Nonce,
                        _settings.DigestState.NonceCount += 1,
                        _settings.DigestState.ClientNonce,
                        _settings.DigestState.Qop,
                        "GET_PARAMETER",
                        _settings.DigestState.Uri,
                        _settings.DigestState.Opaque);

            // Without authentication the header stays empty, and the trailing \r\n in the message
            // template alone ends the request headers.
            header += "\r\n";
        }

        const string message = "GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\n{3}\r\n";

        var packet = string.Format(message,
                                   _settings.Url,
                                   _settings.CSeq++,
                                   _settings.SessionId,
                                   header);

        try
        {
            if (!_settings.UseHttpTunnel)
            {
                var buf = Encoding.ASCII.GetBytes(packet);

                if (_rtspStream == null)
                    return;

                _rtspStream.Write(buf, 0, buf.Length);
            }
            else
            {
                // The POST header's length is that of the base64-encoded request, which is the
                // body actually written below.
                var authHeader = HttpTunnelHeaderBuilder.BuildPostHeader(
                                                                _authenticationType,
                                                                _settings,
                                                                Encoding.ASCII.GetBytes(
                                                                    Base64Encoder.Encode(
                                                                        packet)).Length);
            
                // Each tunnelled keep-alive opens and closes its own TCP connection, bound to the
                // configured local endpoint.
                using (var socket = SocketFactory.CreateTcpClient(false,
                _localEndPoint))
                {
                    socket.Connect(_settings.Host,
                        _settings.Port);

                    var stream = socket.GetStream();

                    var buf = Encoding.ASCII.GetBytes(authHeader);
                    stream.Write(buf, 0, buf.Length);

                    buf = Encoding.ASCII.GetBytes(Base64Encoder.Encode(packet));
                    stream.Write(buf, 0, buf.Length);

                    StreamReader reader = new StreamReader(stream);
                    string result;
                    string response = String.Empty;
                    // Reads only lines that have already arrived, so a slow reply leaves the
                    // response empty and it is treated as a failure.
                    while (stream.DataAvailable && (result = reader.ReadLine()) != null)
                    {
                        response += result;
                    }

                    // Any response that lacks "200" anywhere in its text is logged as a warning;
                    // the loop carries on either way.
                    if (!response.Contains("200"))
                    {
                        Logger.WarningByKey("{7E13A169-ED70-4734-9B41-AB0CF62CC66B}");
                    }
                }
            }
        }
        catch (Exception exc)
        {
            Logger.LogException(exc,
                "Ошибка при посылки данных камере по протоколу RTCP: \n");
        }

        // The next interval is 50 to 70 percent of the session timeout, because Random.Next(5, 8)
        // returns 5, 6 or 7; for 60 and 6 that is 60 * 6 / 10 * 1000 = 36000.
        _keepAliveInterval = _settings.SessionTimeout * _random.Next(5, 8) / 10 * 1000;
    }

    /// <summary>
    /// This receiver builds no payload and always returns null.
    /// </summary>
    protected override byte[] BuildPayload(RtpStreamInfo b)
    {
        return null;
    }
}
