public abstract class RtspRtpParserBase : IFrameParser {
	//<summary>
	//Реализует базовый класс для стандартных процедур после вычисления заголовка
	//RTP.
	//</summary>

    //<summary>
    //The parameters of the parser
    //</summary>
    public abstract void InitializeParameters(ParserParameters parserParameters);

    //<summary>
    //Builds the data which precedes RTCP reports for the given packet
    //</summary>
    protected abstract byte[] BuildPacketPayload(RtpPacketInfo packet);

    //<summary>
    //Receives data from the camera
    //</summary>
    public abstract void ReceiveLoop();

	//<summary>
	//Distinct marker of the parser
	//</summary>
	
	public virtual Basic.Parsing.TransportLevel.ParserType ParserType {
		// Derived parsers may override this, but the base reports itself as an RTP parser.
		get {
			return Basic.Parsing.TransportLevel.ParserType.RtpParser;
		}
	}
	
	//<summary>
	//Packet size which our parser can buffer
	//</summary>
	protected const int MaxBufferSize = 102400;

	//<summary>
	//Minimal interval at which RTCP reports are sent to the camera [ms]
	//</summary>
	protected const int MinRtcpIntervalMs = 5000;

	//<summary>
	//Compensation factor for the randomized RTCP interval (e - 3/2)
	//</summary>
	protected const double RtcpBandwidthFactor = 1.21828;

	//<summary>
	//For stopping threads
	//</summary>
	public volatile bool IsRunning;

    //<summary>
    //Video Server RSTP client parameters.
    //</summary>
    protected MediaDescriptionFilter Session;

    //<summary>
    //Stream which RTCP reports are sent to
    //</summary>
    protected System.IO.Stream Transport;

    //<summary>
    //Network stream for RTSP commands
    //</summary>
    protected System.Net.Sockets.NetworkStream ControlStream;

    //<summary>
    //Processed buffers
    //</summary>
    protected System.Collections.Generic.List<RtpPacketInfo> Packets;

    //<summary>
    //The stream to send data to.
    //</summary>
    protected System.IO.Stream OutputStream;

    //<summary>
    //Authentication Scheme
    //</summary>
    protected Basic.Protocols.RtspRtp.Rtsp.AuthenticationType Authentication;

    //<summary>
    //Whether RTCP reports are sent
    //</summary>
	protected bool RtcpEnabled;

    //<summary>
    //Time interval in which RTCP reports are sent [ms]
    //</summary>
    protected int RtcpIntervalMs;

    //<summary>
    //Average bitrate for calculating the RTCP interval
    //</summary>
    protected double AverageBitrate;

    //<summary>
    //Time interval in which RTSP keep-alive is sent [ms]
    //</summary>
    protected int KeepAliveIntervalMs;

    //<summary>
    //Packetizer options
    //</summary>
    protected PacketizerOptions Connection;

    //<summary>
    //Whether TCP is forced
    //</summary>
    protected bool ForceTcp;

    //<summary>
    //Raised when the parser stops
    //</summary>
    public event System.EventHandler Stopped;

    //<summary>
    //A helper function to raise the Stopped event.
    //</summary>
    protected virtual void OnStopped() {
        // The delegate is copied to a local first so that a handler removed on another thread
        // between the check and the call does not cause a null reference.
        System.EventHandler handler = Stopped;
        if (handler != null)
            handler(this, System.EventArgs.Empty);
    }

    //<summary>
    //Indicates next index
    //</summary>
    protected virtual bool IsSequentialNumber(int current, int previous) {
        // The ushort cast makes the comparison wrap around, so 0 following 65535 still counts as
        // sequential.
        return (ushort)(current - previous) == 1;
    }

    //<summary>
    //Whether the buffer have loss packages
    //</summary>
    protected bool IsInOrder(
        RtpHeader header, 		//The present buffer
        RtpPacketInfo packet 		//A buffer which come from Packets
    ) {
        bool c;

        // PayloadMap must already contain the header's payload type, otherwise the indexer throws
        // KeyNotFoundException.
        c = IsSequentialNumber(
            header.SequenceNumber,
            packet.PayloadMap[header.PayloadType]
        );
        // A packet that directly follows the last one of its own payload type is treated as not
        // out of order, so false is returned.
        if (c)
            return false;
        
        // Otherwise the packet counts as in order only when it follows the last sequence number of
        // some other payload type, which covers payload types that share one sequence counter.
        foreach (System.Collections.Generic.KeyValuePair<int, int> pair in packet.PayloadMap) {
            if (pair.Key != header.PayloadType) {
                if (IsSequentialNumber(header.SequenceNumber, pair.Value)) {
                    c = true; break;
                }
            }
        }

        // True here means a gap was found: the number follows no recorded payload type.
        return !c;
    }

    //<summary>
    //Send RTSP keep-alive 
    //</summary>
    protected void SendKeepAlive() {
        // No keep-alive is sent while the session is stopping, so teardown is not interrupted by a
        // new request.
        if (Session.IsStopping == true)
            return;

        if (!(Session.KeepAliveEnabled))
            return;

        // The gate uses LastKeepAliveTick, which starts at construction time, so the first
        // keep-alive waits one full interval.
        if (!(IntervalGate
            .IsElapsed(ref LastKeepAliveTick, KeepAliveIntervalMs, false)))
            return;

        string str_auth_header = string.Empty;
        if (Authentication != Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.None) {
            str_auth_header = "Authorization: ";
            if (Authentication == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.Basic)
                str_auth_header += "Basic " +
                    AuthHeaderBuilder.BuildBasic(Session.UserName, Session.Password);

            else if (Authentication == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestNoneQop)
                str_auth_header += "Digest " +
                    AuthHeaderBuilder.BuildDigest(
                        Session.UserName,
                        Session.Password,
                        Session.Digest.Realm,
                        Session.Digest.Nonce,
                        "GET_PARAMETER",
                        Session.Digest.Method,
                        Session.Digest.Uri
                        );

            else if (Authentication == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestAuthQop)
                str_auth_header += "Digest " +
                    AuthHeaderBuilder.BuildDigestWithQop(
                        Session.UserName,
                        Session.Password,
                        Session.Digest.Realm,
                        Session.Digest.Nonce,
                        ++Session.Digest.NonceCount,
                        Session.Digest.ClientNonce,
                        Session.Digest.Qop,
                        "GET_PARAMETER",
                        Session.Digest.Method,
                        Session.Digest.Uri
                        );

            // Each header line must end with CRLF; an empty string is used when no authentication
            // is configured.
            str_auth_header += "\r\n";
        }

        // The trailing empty line ends the RTSP request, since the command has no body; CSeq is
        // incremented after use so each request gets a new number.
        string str_command  = string.Format(
            "GET_PARAMETER {0} RTSP/1.0\r\n" +
            "CSeq: {1}\r\n" +
            "Session: {2}\r\n" +
            "{3}\r\n",
            Session.Url,
            Session.CSeq++,
            Session.SessionId,
            str_auth_header);

        //GET_PARAMETER command
        try {
            byte[] buffer;

            // Without a tunnel, the command goes over the existing control stream; if that stream
            // is null, nothing is sent and the interval below is not recomputed.
            if (!(Session.UseHttpTunnel)) {
                //Simple command
                buffer = System.Text.Encoding.ASCII.GetBytes(str_command);

                //Send
                if (ControlStream == null)
                    return;
                ControlStream.Write(buffer, 0, buffer.Length);

            } else {
                //HTTP camera POST to GET
				str_command = Base64Decoder.Encode(str_command);
                //GET pseudo-request
                string str_pseudo_GET = RtspTunnelClient.BuildTunnelPostRequest(Authentication, Session, System.Text.Encoding.ASCII.GetBytes(str_command).Length);

                //Create new TCP client
                using (System.Net.Sockets.TcpClient tcp_client = SocketFactory.CreateTcpClient(false, ForceTcp)) {
                    //Connect to camera
                    tcp_client.Connect(Session.Host, Session.Port);

                    //Send to camera HTTP GET
                    System.Net.Sockets.NetworkStream network_stream = tcp_client.GetStream();
                    // In tunnel mode each keep-alive opens a new TCP connection, sends the HTTP
                    // POST header and then the Base64-encoded command, and waits for the reply.
                    buffer = System.Text.Encoding.ASCII.GetBytes(str_pseudo_GET);
                    network_stream.Write(buffer, 0, buffer.Length);

                    //Send to camera GET_PARAMETER
                    buffer = System.Text.Encoding.ASCII.GetBytes(str_command);
                    network_stream.Write(buffer, 0, buffer.Length);

                    //Analyze camera response
                    System.IO.StreamReader stream_reader = new System.IO.StreamReader(network_stream);
                    string str_buffer;
                    string str_response = string.Empty;
                    // Reading continues until the camera closes the connection, so a camera that
                    // keeps the socket open holds this call for at most one second.
                    network_stream.ReadTimeout = 1000;
                    while ((str_buffer = stream_reader.ReadLine()) != null) {
                        str_response += str_buffer;
                    }
                    //200: OK is the only correct answer
                    if (!(str_response.Contains("200"))) {
                        // A response without "200" is only logged; the keep-alive is not retried.
                        ErrorLogger.LogError("{7E13A169-ED70-4734-9B41-AB0CF62CC66B}");
                    }
                }
                
            }
        } catch (System.Exception e) {
            // Send failures are logged and swallowed, so the next interval is still computed
            // below.
            ErrorLogger.LogException(e, "Ошибка при посылки данных камере по протоколу RTCP: \n");
        }

        // Integer arithmetic runs left to right: with a 60-second timeout and a random value of 5
        // to 7, this gives 30000 to 42000 ms, which keeps the keep-alive inside the session
        // timeout.
        KeepAliveIntervalMs = Session.SessionTimeout
            * RandomSource.Next(5, 8) / 10 * 1000;// [ms]
    }

    //<summary>
    //Send RTCP reports to camera
    //</summary>
    protected void SendRtcpReports() {
        if (!(Session.RtcpSupported))
            return;

        if (!RtcpEnabled)
            return;

        // This is gated like the keep-alive, but on its own tick and on the interval computed at
        // the end of the previous call.
        if (!(IntervalGate
            .IsElapsed(ref LastRtcpTick, RtcpIntervalMs, false)))
            return;

        int remote_total_bytes = 0;
        int remote_bytes_count = 0;

        foreach (RtpPacketInfo packet in Packets) {
            ReceptionStats rtcp_info;
            // Packets whose channel has no reception statistics are skipped and do not count
            // toward the average size.
            if (StatsByChannel.TryGetValue(packet.Channel, out rtcp_info)) {
                // Cumulative loss is expected minus received, computed with unchecked wrapping and
                // then clamped to the signed 24-bit range of the report field.
                int cumulative_lost = (int)unchecked(rtcp_info
                    .ExtendedMaxSequence - rtcp_info.BaseSequence
                    - rtcp_info.ReceivedCount);
                // 8388607 is the largest positive 24-bit value (0x7FFFFF).
                if (cumulative_lost > 8388607) cumulative_lost = 8388607;
                else if (cumulative_lost < 0) {
                    if (cumulative_lost < -8388608) 
                        cumulative_lost = 8388608;
                    // Negative values are stored in 24-bit two's complement, so -1 becomes
                    // 0xFFFFFF.
                    cumulative_lost &= 0xFFFFFF;
                }

                // n1 is the number of packets expected since the last report, and n2 is how many
                // of those were lost.
                uint n1 = unchecked(rtcp_info.ExtendedMaxSequence - rtcp_info.ExpectedPrior);
                uint n2 = unchecked(n1 - rtcp_info.ReceivedInInterval);
                byte fraction_lost;
                if (n1 == 0 || rtcp_info.ReceivedInInterval >= n1)
                    fraction_lost = 0;
                else
                    fraction_lost = (byte)(((ulong)n2 << 8) / n1);

                uint p1 = rtcp_info.LastSrNtpSeconds;
                uint p2 = rtcp_info.LastSrNtpFraction;
                // LSR takes the middle 32 bits of the 64-bit NTP timestamp: the low 16 bits of the
                // seconds and the high 16 bits of the fraction.
                uint lsr = ((p1 & 0xffff) << 16) | (p2 >> 16);

                NtpTime now = rtcp_info.LastSrArrival;
                NtpTime diff1 = NtpTime.Now;
                // Borrowing a second keeps the microsecond difference non-negative.
                if (diff1.Microseconds < now.Microseconds) {
                    diff1.Microseconds += 1000000;
                    --diff1.Seconds;
                }
                NtpTime diff2;
                diff2.Seconds = diff1.Seconds - now.Seconds;
                diff2.Microseconds = diff1.Microseconds - now.Microseconds;

                uint dlsr;
                // If no sender report has been received, LSR is zero and DLSR must be zero as
                // well.
                if (lsr == 0)
                    dlsr = 0;
                else
                    dlsr = (uint)((diff2.Seconds << 16)
                        | (((diff2.Microseconds << 11) + 15625) / 31250) & 0xffff);

                // The interval counters are reset after this report's values are taken, so the
                // next report measures only new packets.
                rtcp_info.StartNewInterval();

                RtcpReceiverReport receiver_report = new RtcpReceiverReport(
                    LocalSsrc,
                    new ReportBlock[] { new ReportBlock(){Ssrc = rtcp_info.Ssrc, FractionLost = fraction_lost, ExtendedHighestSequence = rtcp_info.ExtendedMaxSequence, Jitter = rtcp_info.Jitter, CumulativeLost = cumulative_lost, LastSenderReport = lsr, DelaySinceLastSenderReport = dlsr} });
                System.IO.MemoryStream ms;
                byte[] buffers, buffer;

                RtcpSourceDescription source_description;
                //generate RTCP packet
            
                source_description = new RtcpSourceDescription();
                source_description.Chunks = new SourceDescriptionChunk[1]{
                    new SourceDescriptionChunk(){
                        Ssrc = LocalSsrc,
                        Items = new SourceDescriptionItem[]{
                            new CnameItem(System.Net.Dns.GetHostName())}
                    }};
            
                //RTCP packet
                ms = new System.IO.MemoryStream();
            
                // Any prefix bytes returned by the derived parser are written before the RTCP
                // compound packet.
                buffers = BuildPacketPayload(packet);
                if (buffers != null)
                    ms.Write(buffers, 0, buffers.Length);

                receiver_report.WriteTo(ms);
                source_description.WriteTo(ms);
                buffer = ms.ToArray();

                // When a prefix is present, bytes 2 and 3 are rewritten with the length of the
                // RTCP part, which assumes the prefix is an interleaved header of this shape.
                if (buffers != null) {
                    int length = buffer.Length - buffers.Length;
                    buffer[2] = (byte)(length >> 8);
                    buffer[3] = (byte)length;
                }

                remote_total_bytes += buffer.Length;
                ++remote_bytes_count;

                //Send
                try {
                    // With no transport stream, the method returns early, which also skips the
                    // interval recalculation.
                    if (Transport == null)
                        return;

                    if (Session.Base64Transport) {
                        //Data must be in Base64

                        byte[] base64_data = System.Text.Encoding.UTF8.GetBytes(System.Convert.ToBase64String(buffer));
                        Transport.Write(base64_data, 0, base64_data.Length);

                    } else {
                        Transport.Write(buffer, 0, buffer.Length);
                    }
                } catch (System.Exception eee) {
                    ErrorLogger.LogException(eee, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                }
            }
        }
        
        // The average compound packet size drives the interval; if no report was sent, 52 bytes is
        // assumed.
        if (remote_bytes_count != 0)
            remote_total_bytes /= remote_bytes_count;
        else
            remote_total_bytes = 52;

        // The computed value is never allowed below MinRtcpIntervalMs.
        double interval = remote_total_bytes * 1000 / AverageBitrate;
        if (interval < MinRtcpIntervalMs)
            interval = MinRtcpIntervalMs;

        // Random.Next(1, 4) returns 1 to 3, so the interval is scaled by 0.5, 1 or 1.5.
        interval = interval * RandomSource.Next(1, 4) / 2;

        // Dividing by e - 3/2 corrects the average of the randomized interval; 5000 ms scaled by 1
        // gives about 4104 ms.
        RtcpIntervalMs = (int)(interval / RtcpBandwidthFactor);
    }

    //<summary>
    //Локальный SSRC
    //</summary>
    protected readonly uint LocalSsrc = (uint)RandomSeedProvider.NextSeed();

    //<summary>
    //Генератор случайных чисел
    //</summary>
    protected readonly System.Random RandomSource = new System.Random(RandomSeedProvider.NextSeed());

	//<summary>
	//Reception statistics, key - channel
	//</summary>
    protected readonly System.Collections.Generic.Dictionary<int, ReceptionStats> StatsByChannel = new System.Collections.Generic.Dictionary<int, ReceptionStats>();

	//<remarks>
	//Time of the last RTCP report
	//</remarks>
    protected int? LastRtcpTick = System.Environment.TickCount;

	//<remarks>
	//For resetting - need send RTSP keep-alive in this time intervals
	//</remarks>
    protected int? LastKeepAliveTick = System.Environment.TickCount;
}
