/*
 * Shared base for RTSP/RTP stream parsers that keeps the RTSP session alive and reports reception
 * quality back to the sender. Derived classes supply parameter setup, the run loop and the
 * per-channel prefix from BuildPayload. SendKeepAlive and SendRtcpReports are meant to be called
 * repeatedly: each returns at once until its tick field reports expiry, then sends and computes a
 * fresh randomized delay. RtpChannelDescription holds per-channel state such as the last sequence
 * number per payload type, and RtspRtpHeader parses the fixed RTP header and writes '$'-framed
 * interleaved packets.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Gardalor;
using Basic.Data;
using Basic.Parsing.TransportLevel;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using System.Collections.Generic;
using System.Threading;
public abstract partial class RtspRtpStreamBase : IParser {
    protected const int BufferSize = 102400;
    protected const int MinRtcpIntervalMs = 5000;
    protected const double RtcpIntervalFactor = 1.21828;
    public volatile bool IsActive;
    /// <summary>
    /// Random per instance; used as the sender SSRC of every receiver report and SDES chunk this
    /// parser emits.
    /// </summary>
    protected readonly uint Ssrc = (uint)ThreadSafeRandom.GetRandom();
    protected SdpTrackParser SdpParser;
    protected Stream InputStream;
    protected Stream RtspStream;
    protected List<RtpChannelDescription> Packets;
    protected Stream TransportStream;
    protected readonly Random Random = new Random(ThreadSafeRandom.GetRandom());
    /// <summary>
    /// Keyed by the channel's Ssrc field; channels with no entry are skipped when reports are
    /// built.
    /// </summary>
    protected readonly Dictionary<int, RtpSourceStatistics> Statistics = new Dictionary<int, RtpSourceStatistics>();
    /// <summary>
    /// Starting at the current tick makes the first report and keep-alive wait for their delays
    /// instead of firing at once.
    /// </summary>
    protected int? LastRtcpTick = new int?(Environment.TickCount);
    protected int? LastKeepAliveTick = new int?(Environment.TickCount);
    protected AuthenticationType Authentication;
    protected bool RtcpEnabled;
    protected int RtcpDelay;
    protected double RtcpBandwidth;
    protected int KeepAliveDelay;
    protected DeviceDumpWriter clock;
    protected readonly ReceiveDelayMonitor logger = new ReceiveDelayMonitor("DevRtpStreamParser");
    protected bool IsSecure;
    protected bool IsInitialized;
    public abstract void InitializeParameters(ParserParameters parserParameters);
    protected abstract byte[] BuildPayload(RtpChannelDescription p0);
    public abstract void RunAsync(CancellationToken p0);
    public virtual ParserType ParserType {
        get {
            return ParserType.RtpParser;
        }
    }
    public event EventHandler StateChanged;
    protected virtual void OnStateChanged() {
        EventHandler a = StateChanged;
        if (a == null) {
            return;
        }
        a(this, EventArgs.Empty);
    }
    /// <summary>
    /// The ushort cast makes the check wrap at 16 bits, e.g. a=0, b=65535 gives (ushort)1 and
    /// counts as the next sequence.
    /// </summary>
    protected virtual bool IsNextSequence(int a, int b) {
        return (ushort)(a - b) == 1;
    }
    /// <summary>
    /// Returns false when the number directly follows the last one of its own payload type, or of
    /// any other payload type in the map, and true otherwise; the indexer throws if the packet's
    /// payload type has no entry.
    /// </summary>
    protected bool IsSequenceUnique(RtspRtpHeader a, RtpChannelDescription b) {
        int d = b.LastSequenceNumbers[(int)a.PayloadType];
        if (IsNextSequence(a.SequenceNumber, d)) {
            return false;
        }
        bool f = false;
        foreach (KeyValuePair<int, int> p in b.LastSequenceNumbers) {
            if (p.Key != a.PayloadType) {
                int s = p.Value;
                if (IsNextSequence(a.SequenceNumber, s)) {
                    f = true;
                    break;
                }
            }
        }
        return !f;
    }
    protected virtual void SendKeepAlive() {
        if (SdpParser.IsSecure) {
            return;
        }
        if (!SdpParser.SupportsGetParameter || SdpParser.DisableRtspKeepAlive) {
            return;
        }
        if (!TickTimeout.ExpireAndRestart(ref LastKeepAliveTick, KeepAliveDelay, false)) {
            return;
        }
        string a = string.Empty;
        // An authorization header is added only when an authentication type is set; otherwise the
        // fourth placeholder stays empty.
        if (Authentication != 0) {
            a = RtspConnectionBase.BuildAuthorizationHeader("GET_PARAMETER", Authentication, SdpParser.ContentBase, SdpParser.AuthorizationHeader, SdpParser);
        }
        // ChannelCount is post-incremented, so each keep-alive carries a new CSeq.
        string b = string.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\n{3}\r\n", new object[]{SdpParser.LastSdpResponse, SdpParser.ChannelCount++, SdpParser.SessionId, a});
        try {
            if (!SdpParser.UseRtspTcp) {
                byte[] c = Encoding.ASCII.GetBytes(b);
                if (RtspStream == null) {
                    return;
                }
                RtspStream.Write(c, 0, c.Length);
            } else {
                // In tunnel mode the whole request is base64-encoded and sent as the body of a
                // POST on a new TCP connection, then the reply is read until the peer closes it
                // and checked for "200".
                b = BitConverterHelper.ToBase64Ascii(b);
                string i = RtspHttpTunnelClient.BuildPostRequest(Authentication, SdpParser, Encoding.ASCII.GetBytes(b).Length);
                using (TcpClient d = TcpClientFactory.CreateTcpClient(false, IsSecure)) {
                    d.Connect(SdpParser.SessionName, SdpParser.StreamNumber);
                    NetworkStream f = d.GetStream();
                    byte[] g = Encoding.ASCII.GetBytes(i);
                    f.Write(g, 0, g.Length);
                    g = Encoding.ASCII.GetBytes(b);
                    f.Write(g, 0, g.Length);
                    StreamReader m = new StreamReader(f);
                    string s;
                    string p = string.Empty;
                    while ((s = m.ReadLine()) != null) {
                        p += s;
                    }
                    if (!p.Contains("200")) {
                        LogFacade.LogDebugMessage("{7E13A169-ED70-4734-9B41-AB0CF62CC66B}");
                    }
                }
            }
        } catch (Exception ex) {
            LogFacade.LogExceptionMessage(ex, "Ошибка при посылке KeepAlive по протоколу RTSP: \n");
        }
        // Integer arithmetic truncates before scaling to milliseconds: TimeoutSeconds=60 with 6
        // gives 360/10*1000 = 36000 ms, while 5 with 7 gives 35/10*1000 = 3000 ms.
        KeepAliveDelay = SdpParser.TimeoutSeconds * Random.Next(5, 8) / 10 * 1000;
    }
    protected void SendRtcpReports(Stream a) {
        if (SdpParser.IsInterleaved) {
            return;
        }
        if (!RtcpEnabled || SdpParser.DisableRtcpReports) {
            return;
        }
        if (!TickTimeout.ExpireAndRestart(ref LastRtcpTick, RtcpDelay, false)) {
            return;
        }
        int b = 0;
        int d = 0;
        double f;
        foreach (RtpChannelDescription p in Packets) {
            RtpSourceStatistics s;
            if (!Statistics.TryGetValue(p.Ssrc, out s)) {
                continue;
            }
            // Difference between max and min sequence minus ConsecutiveSequence, limited to a
            // 24-bit field; values above 8388607 are capped and negative ones are masked to 24-bit
            // two's complement.
            int x = (int)((long)(ulong)(s.MaxSequence - s.MinSequence) - s.ConsecutiveSequence);
            if (x > 8388607) {
                x = 8388607;
            } else if (x < 0) {
                if (x < -8388608) {
                    x = 8388608;
                }
                x &= 0x00ffffff;
            }
            uint y = s.MaxSequence - s.BaseSequence;
            uint h = y - s.ReceivedPackets;
            byte i;
            if (y == 0 || s.ReceivedPackets > y) {
                i = 0;
            } else {
                // Loss as an 8-bit fixed-point fraction: 200 expected with 10 lost gives
                // (10<<8)/200 = 12; zero expected or more received than expected gives 0.
                i = (byte)((h << 8) / y);
            }
            uint j = s.NtpSeconds;
            uint k = s.NtpFraction;
            // Middle 32 bits of the 64-bit NTP time of the last sender report.
            uint l = ((j & 0xffff) << 16) | (k >> 16);
            UnixTime2 m = s.LastSenderReportTime;
            UnixTime2 n = UnixTime2.Now;
            // Borrows one second so the microsecond difference below is never negative.
            if (n.Microseconds < m.Microseconds) {
                n.Microseconds += 1000000L;
                --n.Seconds;
            }
            UnixTime2 o = new UnixTime2();
            o.Seconds = n.Seconds - m.Seconds;
            o.Microseconds = n.Microseconds - m.Microseconds;
            uint q;
            // Zero means no sender report was recorded, so the delay is reported as 0.
            if (l == 0) {
                q = 0;
            } else {
                // Delay in 1/65536 s units: 65536/1000000 equals 2048/31250, and adding 15625
                // rounds, so 500000 µs gives 32768.
                q = (uint)((o.Seconds << 16) | (((o.Microseconds << 11) + 15625) / 31250 & 0xffff));
            }
            s.ResetInterval();
            ReceiverReportPacket r = new ReceiverReportPacket(Ssrc, new RtcpSenderInfo[] {
                new RtcpSenderInfo {
                    Ssrc = s.Ssrc,
                    NtpSeconds = i,
                    RtpTimestamp = s.MaxSequence,
                    Jitter = s.Jitter,
                    NtpFraction = x,
                    OctetCount = l,
                    Reserved = q,
                },
            });
            ChunkBlockCollection t = new ChunkBlockCollection();
            t.Chunks = new ChunkItem[] {
                new ChunkItem {
                    SourceSsrc = Ssrc,
                    Blocks = new RtcpSubBlock[] {
                        new NameSubBlock(System.Net.Dns.GetHostName()),
                    },
                },
            };
            // Compound packet: optional prefix from BuildPayload, then the receiver report, then
            // an SDES chunk carrying the host name.
            MemoryStream u = new MemoryStream();
            byte[] v = BuildPayload(p);
            if (v != null) {
                u.Write(v, 0, v.Length);
            }
            r.WriteTo(u);
            t.WriteTo(u);
            byte[] w = u.ToArray();
            if (v != null) {
                int z = w.Length - v.Length;
                // With a prefix, bytes 2 and 3 are rewritten as a big-endian count of the bytes
                // after the prefix.
                w[2] = (byte)(z >> 8);
                w[3] = (byte)z;
            }
            b += w.Length;
            d++;
            try {
                // A null stream ends the whole method, so RtcpDelay is not recomputed.
                if (a == null) {
                    return;
                }
                if (SdpParser.IsMetadataEnabled) {
                    // With metadata enabled the packet goes out as base64 text instead of raw
                    // bytes.
                    byte[] aa = Encoding.UTF8.GetBytes(Convert.ToBase64String(w));
                    a.Write(aa, 0, aa.Length);
                } else {
                    a.Write(w, 0, w.Length);
                }
            } catch (Exception ex) {
                LogFacade.LogExceptionMessage(ex, "Ошибка при посылке данных камере по протоколу RTCP: \n");
            }
        }
        // Average packet size drives the next interval; with nothing sent, 52 bytes is assumed.
        if (d != 0) {
            b /= d;
        } else {
            b = 52;
        }
        // Example: 52 bytes at bandwidth 10 gives 5200 ms; Random.Next(1,4)/2 scales it by 0.5, 1
        // or 1.5, and with factor 1 dividing by 1.21828 yields about 4268 ms.
        f = (double)((b * 1000) / RtcpBandwidth);
        if (f < MinRtcpIntervalMs) {
            f = MinRtcpIntervalMs;
        }
        f = (double)(f * Random.Next(1, 4) / 2);
        RtcpDelay = (int)(f / RtcpIntervalFactor);
    }
}
public class RtpChannelDescription {
    public Dictionary<int, int> LastSequenceNumbers = new Dictionary<int, int>();
    public uint? LastTimestamp;
    public long ReceiveTicks;
    public int Ssrc;
    public int Channel;
    public int PayloadType;
    public byte[] Payload;
    public bool Marker;
    private RtpChannelType channelType;
    public RtpChannelType ChannelType {
        get {
            return channelType;
        }
        set {
            channelType = value;
        }
    }
    public ByteDataHandler Context;
    public Action<Basic.Data.ByteDataChunk> ChunkHandler;
    /// <summary>
    /// Builds the description from a config, taking Ssrc from RtpInterleavedPort, Channel from
    /// RtcpInterleavedPort and the prefix settings from Prefix and PrefixOnlyAfterMarker.
    /// </summary>
    public RtpChannelDescription(RtpChannelConfig a) {
        Ssrc = a.RtpInterleavedPort;
        Channel = a.RtcpInterleavedPort;
        PayloadType = a.PayloadType;
        Payload = a.Prefix;
        Marker = a.PrefixOnlyAfterMarker;
    }
    public RtpChannelDescription(int a, int b, int d, byte[] f, bool m, ByteDataHandler p = null, Action<ByteDataChunk> s = null) {
        Ssrc = a;
        Channel = b;
        PayloadType = d;
        Payload = f;
        Marker = m;
        Context = p;
        ChunkHandler = s;
    }
}
public class RtspRtpHeader {
    public byte Version;
    public bool Padding;
    public bool Extension;
    public byte CsrcCount;
    public bool Marker;
    public byte PayloadType;
    public ushort SequenceNumber;
    public uint Timestamp;
    public uint Ssrc;
    public int HeaderLength = 12;
    /// <summary>
    /// Reads the 12-byte fixed header at offset b in network byte order; the caller must supply at
    /// least 12 bytes from b.
    /// </summary>
    public void Parse(byte[] a, int b, int d) {
        Version = unchecked((byte)(a[b] >> 6));
        Padding = (a[b] & 0x20) == 0x20;
        Extension = (a[b] & 0x10) == 0x10;
        CsrcCount = unchecked((byte)(a[b] & 0x0F));
        // Counts 4 bytes per CSRC entry, e.g. CsrcCount=2 gives 20.
        HeaderLength = 12 + 4 * CsrcCount;
        Marker = ((a[b + 1] >> 7) == 1);
        PayloadType = unchecked((byte)(a[b + 1] & 0x7F));
        SequenceNumber = (ushort)((a[b + 2] << 8) | a[b + 3]);
        Timestamp = (uint)((a[b + 4] << 24) | (a[b + 5] << 16) | (a[b + 6] << 8) | a[b + 7]);
        Ssrc = (uint)((a[b + 8] << 24) | (a[b + 9] << 16) | (a[b + 10] << 8) | a[b + 11]);
    }
    /// <summary>
    /// Frames the packet for interleaved transport: '$', channel byte b, a 16-bit length of header
    /// plus payload, then the RTP header with version 2 and the payload copied after byte 16; a
    /// 100-byte payload gives length 112 in a 116-byte buffer.
    /// </summary>
    public IReferencedBytes Serialize(IBytesMemoryManager a, byte b, IReferencedBytes d) {
        int f = 12 + d.Length;
        int m = 0;
        IReferencedBytes p = a.CreateReferencedBytes(4 + f);
        p[0] = (byte)'$';
        p[1] = b;
        p[2] = (byte)(f >> 8);
        p[3] = (byte)f;
        p[4] = m == 0 ? (byte)0x80 : (byte)0xa0;
        p[5] = (byte)(PayloadType & 0x7f);
        if (Marker) {
            p[5] |= 0x80;
        }
        p[6] = (byte)(SequenceNumber >> 8);
        p[7] = (byte)(SequenceNumber);
        p[8] = (byte)(Timestamp >> 24);
        p[9] = (byte)(Timestamp >> 16);
        p[10] = (byte)(Timestamp >> 8);
        p[11] = (byte)(Timestamp);
        p[12] = (byte)(Ssrc >> 24);
        p[13] = (byte)(Ssrc >> 16);
        p[14] = (byte)(Ssrc >> 8);
        p[15] = (byte)(Ssrc);
        Buffer.BlockCopy(d.Buffer, d.Offset, p.Buffer, p.Offset + 12 + 4, d.Length);
        if (m > 0) {
            p[p.Length - 1] = (byte)m;
        }
        return p;
    }
    public static int DefaultPacketSize = 72;
}
