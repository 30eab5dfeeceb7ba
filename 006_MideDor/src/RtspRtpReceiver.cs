/*
 * Receives RTP media from a configured transport and feeds each packet's payload to channel
 * callbacks, while also handling RTCP and RTSP keep-alives. Configure copies settings, transports,
 * channels, authentication type and the control stream out of an RtpParserParameters, and
 * ReceiveLoop relies on those fields being set. Each pass of the loop may send an RTCP report and
 * a keep-alive, then drains pending RTCP packets, discards bytes waiting on the control stream and
 * reads one RTP packet. That packet is matched to channels by transport channel number and checked
 * for sequence gaps per payload type. Header, extension and padding are stripped, an optional
 * prefix is added, and the payload is passed on with an elapsed time in milliseconds.
 * SendKeepAlive sends GET_PARAMETER either on the control stream or over a fresh HTTP-tunnel
 * connection, then picks a randomized next interval.
 */
using System.Linq;

internal class RtspRtpReceiver : IFrameSource
{
    private System.Net.Sockets.NetworkStream _networkStream;

    public override void Configure(TransportPattern pattern)
    {
        // A pattern of any other type is ignored and every field keeps its previous value.
        var parameters = pattern as RtpParserParameters;
        if (parameters == null)
            return;

        _settings = parameters.GetSettings();
        _createClientFlag = _settings.CreateClientFlag;
        _rtpTransport = (RtpTransport)parameters.GetRtpTransport();
        _rtcpTransport = (RtpTransport)parameters.GetRtcpTransport();
        _channels = parameters.GetChannels();
        _authenticationType = parameters.GetAuthenticationType();
        // The stream is cast to NetworkStream so ReceiveLoop can poll DataAvailable, and the same
        // object serves as _controlStream for keep-alive writes; a stream of another type makes
        // the cast throw InvalidCastException.
        _networkStream = (System.Net.Sockets.NetworkStream)parameters.GetControlStream();
        _controlStream = _networkStream;
    }

    public override void ReceiveLoop(System.Threading.CancellationToken token)
    {
        int sequenceErrors = 0;
        int extensionErrors = 0;
        // A bitrate of 0 means 500, giving 0.05 * 500 * 1024 / 8 = 3200 bytes per interval.
        int bitrate = _settings.Bitrate == 0 ? 500 : _settings.Bitrate;
        _bytesPerInterval = 0.05 * bitrate * 1024 / 8;
        _receiveTimeout = 2500;
        // For example, a session timeout of 60 gives 60 / 2 * 1000 = 30000.
        _keepAliveInterval = _settings.SessionTimeout / 2 * 1000;
        _validationEnabled = !_settings.DisableValidation;
        // One buffer is shared by the RTCP, control-stream and RTP reads, and payload and
        // extension are views into it, so data handed to callbacks is overwritten by the next
        // read.
        byte[] buffer = new byte[102400];
        RtpPacket10 packet = new RtpPacket10();
        var payload = new Basic.Data.ByteDataChunk(buffer, 0, 0);
        var extension = new Basic.Data.ByteDataChunk(buffer, 0, 0);
        // The loop also ends when an RTCP BYE arrives and when the RTP read throws at end of
        // stream.
        while (!token.IsCancellationRequested && !_stopped)
        {
            if (_settings.UseRtcp)
            {
                SendRtcpReport(_rtcpTransport);
                SendKeepAlive();
            }

            while (_rtcpTransport.HasData())
            {
                // A single read can hold a compound RTCP packet, so the inner loop keeps parsing
                // until the memory stream is used up.
                var rtcpLength = _rtcpTransport.Read(buffer, 0, buffer.Length);
                try
                {
                    var rtcpStream = new System.IO.MemoryStream(buffer, 0, rtcpLength);
                    while (rtcpStream.Position < rtcpStream.Length)
                    {
                        var rtcpPacket = RtcpPacketReader.Read(rtcpStream);
                        var report = rtcpPacket as RtcpPacket3;
                        if (report != null)
                        {
                            // A sender report updates the channel whose state carries the same
                            // SSRC, and reports for an unknown SSRC are ignored.
                            var state = _channelStates.Values.FirstOrDefault(item => item.GetSsrc() == report.Ssrc);
                            if (state != null)
                            {
                                state.UpdateSenderReport(report.NtpTimestamp, report.RtpTimestamp, report.PacketCount);
                            }
                        }
                        else if (rtcpPacket is RtcpByeMessage)
                        {
                            Logger.LogError("Камера завершает соединение согласно RTCP");
                            // BYE leaves ReceiveLoop entirely, not just the RTCP loop.
                            return;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // A parse error drops the rest of this read, and draining goes on with the
                    // next one.
                    Logger.LogException(ex, "Ошибка при парсинге RTCP");
                }
            }

            while (_networkStream.DataAvailable)
                _networkStream.Read(buffer, 0, buffer.Length);
            // A read of zero or fewer bytes ends the loop with EndOfStreamException, which is not
            // caught here.
            int received = _rtpTransport.Read(buffer, 0, buffer.Length);
            if (received <= 0)
                throw new System.IO.EndOfStreamException("Достигнут конец потока при получении данных по RTP");
            int offset = 0;
            // Only the fixed minimum header is parsed first; packets that are not version 2 or are
            // shorter than their header are skipped without a log.
            packet.Parse(buffer, offset, RtpPacket10.MinimumLength);
            if (packet.Version == 2 && received >= packet.HeaderSize)
            {
                offset += packet.HeaderSize;
                // Channel state is keyed by the transport's channel number, and the SSRC of the
                // first packet seen there is the one kept for RTCP matching.
                int channelNumber = (int)_rtpTransport.GetChannelNumber();
                RtpChannelState state;
                if (!_channelStates.ContainsKey(channelNumber))
                {
                    state = new RtpChannelState(packet.Ssrc);
                    _channelStates.Add(channelNumber, state);
                }
                else
                    state = _channelStates[channelNumber];
                int clockRate;
                // When the payload type has no clock rate, TryGetValue sets clockRate to 0, so the
                // state is not updated, timestamp tracking is skipped and 0.0 is reported as the
                // time.
                if (_settings.ClockRates.TryGetValue(packet.PayloadType, out clockRate))
                    state.Update(packet.SequenceNumber, packet.Timestamp, clockRate, true);
                foreach (var channel in _channels)
                {
                    if (channel.ChannelNumber == channelNumber)
                    {
                        bool isFirst=false;
                        // Sequence numbers are tracked per payload type within a channel, so
                        // interleaved types are checked separately.
                        if (channel.LastSequenceNumbers.ContainsKey(packet.PayloadType))
                        {
                            if (IsSequenceBroken(packet, channel))
                            {
                                // On a gap the channel's frame callback gets a null payload,
                                // marker false and time 0.0, but only for the channel's own
                                // payload type.
                                if (channel.PayloadType == packet.PayloadType && channel.FrameReceived != null)
                                    channel.FrameReceived(null, false, 0.0);
                                // Only the first 10 gaps in a run of ReceiveLoop are logged and
                                // reported through OnSequenceError, since the counter is never
                                // reset.
                                if (sequenceErrors < 10)
                                {
                                    Logger.LogError(string.Format("Нарушение последовательности в RTP, тип нагрузки {0}, предыдущее значение {1}, текущее значение {2}", packet.PayloadType, channel.LastSequenceNumbers[packet.PayloadType], packet.SequenceNumber));
                                    OnSequenceError();
                                    sequenceErrors++;
                                }
                            }
                            channel.LastSequenceNumbers[packet.PayloadType] = packet.SequenceNumber;
                        }
                        else
                        {
                            // isFirst is true only for the first packet of this payload type on
                            // the channel, and it drives PrefixFirstOnly.
                            isFirst = true;
                            channel.LastSequenceNumbers.Add(packet.PayloadType, packet.SequenceNumber);
                        }
                        if (channel.PayloadType == packet.PayloadType)
                        {
                            int extensionSize = 0;
                            int extensionLength = 0;
                            if (packet.HasExtension)
                            {
                                // The extension header has two profile bytes followed by a
                                // big-endian length in 32-bit words, so length bytes 0x00 0x02
                                // give 8 bytes and an extensionSize of 12.
                                extensionLength = ((buffer[offset + 2] << 8) | buffer[offset + 3]) * 4;
                                if (extensionLength < 0)
                                {
                                    if (extensionErrors < 10)
                                    {
                                        Logger.LogError(string.Format("Отрицательный размер расширенного заголовка в RTP {0}", extensionLength));
                                        extensionErrors++;
                                    }
                                    continue;
                                }
                                extensionSize = extensionLength + 4;
                                ((Basic.Data.DataChunk<byte>)extension).BeginOffset = offset + 4;
                                ((Basic.Data.DataChunk<byte>)extension).Length = extensionLength;
                            }
                            // For example, 1400 received bytes, a 12-byte header and a 12-byte
                            // extension leave 1376 payload bytes.
                            int payloadSize = received - packet.HeaderSize - extensionSize;
                            if (packet.HasPadding)
                                payloadSize -= buffer[offset + extensionSize + payloadSize - 1];
                            if (payloadSize <= 0)
                                Logger.LogError("Некорректный размер полезной нагрузки в RTP, камера шлет неверные данные");
                            else
                            {
                                // The prefix is added to every packet when PrefixFirstOnly is
                                // false, and otherwise only to the first packet of the payload
                                // type.
                                if (channel.Prefix != null && (channel.PrefixFirstOnly & isFirst | !channel.PrefixFirstOnly))
                                {
                                    int payloadOffset = offset + extensionSize;
                                    // The prefix is written over the already-consumed header bytes
                                    // right before the payload, so the payload is not copied; a
                                    // prefix longer than header plus extension makes prefixOffset
                                    // negative and BlockCopy throws.
                                    int prefixOffset = payloadOffset - channel.Prefix.Length;
                                    System.Buffer.BlockCopy(channel.Prefix, 0, buffer, prefixOffset, channel.Prefix.Length);
                                    ((Basic.Data.DataChunk<byte>)payload).BeginOffset = prefixOffset;
                                    ((Basic.Data.DataChunk<byte>)payload).Length = payloadSize + channel.Prefix.Length;
                                }
                                else
                                {
                                    ((Basic.Data.DataChunk<byte>)payload).BeginOffset = offset + extensionSize;
                                    ((Basic.Data.DataChunk<byte>)payload).Length = payloadSize;
                                }
                                if (extensionLength != 0 && channel.ExtensionReceived != null)
                                    channel.ExtensionReceived(extension);
                                // Without a frame callback the packet is dropped and no other
                                // channel is checked.
                                if (channel.FrameReceived == null)
                                    break;
                                // Elapsed time advances only on marker packets, by the gap between
                                // consecutive marker timestamps; at 90000 Hz a gap of 3600 gives
                                // 3600 * 1000 / 90000 = 40 ms.
                                if (packet.Marker && clockRate != 0)
                                {
                                    if (channel.LastTimestamp.HasValue)
                                        channel.ElapsedTimestamp += (packet.Timestamp - channel.LastTimestamp.Value);
                                    channel.LastTimestamp = packet.Timestamp;
                                }
                                channel.FrameReceived(payload, packet.Marker, clockRate != 0 ? (double)(channel.ElapsedTimestamp * 1000L) / clockRate : 0.0);
                                // At most one matching channel receives each packet.
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    protected void SendKeepAlive()
    {
        // No keep-alive is sent when keep-alives are disabled, when GET_PARAMETER is unsupported
        // or when the interval has not yet passed.
        if (_settings.KeepAliveDisabled)
            return;
        if (!_settings.SupportsGetParameter)
            return;
        if (!IntervalTimer.HasTimedOut(ref this._lastKeepAlive, _keepAliveInterval, false))
            return;

        // With no authentication this stays empty; otherwise it becomes one complete header line
        // ending in CRLF.
        string authorization = string.Empty;
        if (_authenticationType != Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.None)
        {
            authorization = "Authorization: ";
            if (_authenticationType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.Basic)
                authorization += "Basic " + BasicAuthEncoder.EncodeBasic(_settings.UserName, _settings.Password);
            else if (_authenticationType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.Digest)
                authorization += "Digest " + BasicAuthEncoder.EncodeDigest(_settings.UserName, _settings.Password, _settings.Authentication.Realm, _settings.Authentication.Nonce, "GET_PARAMETER", _settings.Authentication.Uri, "");
            else if (_authenticationType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.Digest_NC)
                authorization += "Digest " + BasicAuthEncoder.EncodeDigestWithCounter(_settings.UserName, _settings.Password, _settings.Authentication.Realm, _settings.Authentication.Nonce, ++_settings.Authentication.NonceCount,
        _settings.Authentication.ClientNonce, _settings.Authentication.Qop, "GET_PARAMETER", _settings.Authentication.Uri, "");
            authorization += "\r\n";
        }

        // CSeq is post-incremented, so this request uses the current value, and the trailing CRLF
        // after the optional authorization line ends the headers.
        string request = string.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\n{3}\r\n", _settings.Url, _settings.CSeq++, _settings.SessionId, authorization);
        try
        {
            byte[] data;
            if (!_settings.UseHttpTunnel)
            {
                data = System.Text.Encoding.ASCII.GetBytes(request);
                // With no control stream the request is skipped, and the early return also skips
                // the interval update at the end.
                if (this._controlStream == null)
                    return;
                this._controlStream.Write(data, 0, data.Length);
            }
            else
            {
                // The tunnel header carries the length of the encoded request, and each keep-alive
                // opens and disposes its own connection.
                string header = RequestSigner.CreateHeader(this._authenticationType, _settings, System.Text.Encoding.ASCII.GetBytes(HttpTunnelEncoder.Encode(request)).Length);
                using (var client = SocketFactory.CreateClient(false, this._createClientFlag))
                {
                    client.Connect(_settings.Host, _settings.Port);
                    var stream = client.GetStream();
                    data = System.Text.Encoding.ASCII.GetBytes(header);
                    stream.Write(data, 0, data.Length);
                    data = System.Text.Encoding.ASCII.GetBytes(HttpTunnelEncoder.Encode(request));
                    stream.Write(data, 0, data.Length);
                    var reader = new System.IO.StreamReader(stream);
                    string line;
                    var response = string.Empty;
                    // Only lines already available are read, so the response may be partial, and a
                    // missing 200 is logged but not treated as an error.
                    while (stream.DataAvailable && (line = reader.ReadLine()) != null)
                        response += line;
                    if (!response.Contains("200"))
                        Logger.Log("{7E13A169-ED70-4734-9B41-AB0CF62CC66B}");
                }
            }

        }
        catch (System.Exception ex)
        {
            // Send failures are logged, not thrown, and the interval is still recomputed.
            Logger.LogError2(ex, "Ошибка при посылки данных камере по протоколу RTCP: \n");
        }

        // Random.Next(5, 8) yields 5, 6 or 7, so a 60-second timeout gives 30000, 36000 or 42000.
        _keepAliveInterval = _settings.SessionTimeout * _random.Next(5, 8) / 10 * 1000;
    }

    protected override byte[] CreateInitialBytes(RtpChannel channel)
    {
        // This receiver supplies no initial bytes for any channel.
        return null;
    }
}
