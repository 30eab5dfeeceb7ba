/*
 * Holds the parameters of an RTSP/RTP session that can be written to XML and read back, a clock
 * value in seconds and microseconds, and receive statistics for one RTP source. RtspRtpSession
 * writes its channel list, its codec settings and three integers in a fixed order. It reads them
 * back in the same order and picks the concrete stream-info type from the runtime type of the
 * codec settings. RtpStatistics takes one ProcessPacket call per received packet, which extends
 * 16-bit sequence numbers, measures gaps between arrivals, smooths jitter and moves a burst
 * reference time forward. UpdateSenderReport rebases that reference and ResetInterval starts a new
 * counting interval; both clocks read UnixTime.Now.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Of all its members, only Channels and the codec settings, BitRate, GroupOfPicture and Port of
/// RtpStreamInfo go through XML; the stream properties, Authentication and IsEnabled are not
/// written or read.
/// </summary>
public class RtspRtpSession : ParserParams, System.Xml.Serialization.IXmlSerializable
{
    public Stream RtspControlStream { get; set; }
    public Stream RtpDataStream { get; set; }
    public List<RtpChannel> Channels { get; set; }
    public ChannelSetupContext RtpStreamInfo { get; set; }
    public Basic.Protocols.RtspRtp.Rtsp.AuthenticationType Authentication { get; set; }
    public Stream SendStream { get; set; }
    public Stream ReceiveStream { get; set; }
    public Stream LogStream { get; set; }
    public Stream CacheStream { get; set; }
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Leaves Channels and RtpStreamInfo null until ReadXml or the setters fill them.
    /// </summary>
    public RtspRtpSession()
    {
    }

    public RtspRtpSession(Stream stream, Stream controlStream, Stream dataStream, List<RtpChannel> channels, ChannelSetupContext info, Basic.Protocols.RtspRtp.Rtsp.AuthenticationType authentication)
        : base(stream)
    {
        RtspControlStream = controlStream;
        RtpDataStream = dataStream;
        Channels = channels;
        RtpStreamInfo = info;
        Authentication = authentication;
    }

    public System.Xml.Schema.XmlSchema GetSchema()
    {
        return null;
    }

    public void ReadXml(System.Xml.XmlReader reader)
    {
        // Steps past the wrapper start element the reader is positioned on; the ReadEndElement at
        // the end consumes its closing tag, so the whole object is consumed.
        reader.Read();
        var rtpChannels = new System.Xml.Serialization.XmlSerializer(typeof(List<RtpTrackSnapshot>));
        var rtpXmlSerializedChannels = (List<RtpTrackSnapshot>)rtpChannels.Deserialize(reader);
        // Each snapshot read from XML is turned back into a live RtpChannel.
        Channels = new List<RtpChannel>(rtpXmlSerializedChannels.Select(rtpXmlSerializedChannel => new RtpChannel(rtpXmlSerializedChannel)));
        var type = new System.Xml.Serialization.XmlSerializer(typeof(VideoCodecXmlInfo));
        var o = (VideoCodecXmlInfo)type.Deserialize(reader);

        // The concrete RtpStreamInfo type follows the runtime type of the codec settings; for
        // example, H264FormatContext yields H264SdpVideoMedia. Any other type throws
        // NotSupportedException, so a new codec settings class needs its own branch here.
        if (o is H264FormatContext)
            RtpStreamInfo = new H264SdpVideoMedia();
        else if (o is H264CodecConfig || o is CodecFilter)
            RtpStreamInfo = new JpegSessionDescriptor();
        else if (o is Mpeg4CodecConfig)
            RtpStreamInfo = new AlternateStreamInfoB();
        else if (o is ParameterSetsHolder)
            RtpStreamInfo = new HevcSdpFilter();
        else
            throw new NotSupportedException("Неизвестный тип видеокодека при сериализации параметров Rtp-парсера");

        RtpStreamInfo.VideoCodecSettings = o;
        // WriteXml does not store these flags, so every session read from XML comes back
        // video-only and marked configured.
        RtpStreamInfo.UseAudio = false;
        RtpStreamInfo.UseVideo = true;
        RtpStreamInfo.IsConfigured = true;
        var intSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Int32));
        // The three integers are read in the order WriteXml writes them; changing the order on one
        // side only swaps the values between BitRate, GroupOfPicture and Port.
        RtpStreamInfo.BitRate = (int)intSerializer.Deserialize(reader);
        RtpStreamInfo.GroupOfPicture = (int)intSerializer.Deserialize(reader);
        RtpStreamInfo.Port = (int)intSerializer.Deserialize(reader);
        reader.ReadEndElement();
    }

    public void WriteXml(System.Xml.XmlWriter writer)
    {
        // This write order is the format ReadXml expects: channel list, codec settings, then
        // BitRate, GroupOfPicture and Port. No wrapper element is written here because the outer
        // XmlSerializer writes it.
        var rtpChannels = Channels.Select(rtpChannel => new RtpTrackSnapshot(rtpChannel)).ToList();
        var rtpChannelsWriter = new System.Xml.Serialization.XmlSerializer(typeof(List<RtpTrackSnapshot>));
        rtpChannelsWriter.Serialize(writer, rtpChannels);
        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(VideoCodecXmlInfo));
        serializer.Serialize(writer, RtpStreamInfo.VideoCodecSettings);
        var intSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Int32));
        intSerializer.Serialize(writer, RtpStreamInfo.BitRate);
        intSerializer.Serialize(writer, RtpStreamInfo.GroupOfPicture);
        intSerializer.Serialize(writer, RtpStreamInfo.Port);
    }
}

/// <summary>
/// Time since the Unix epoch, split into whole seconds and a remainder in microseconds.
/// </summary>
public struct UnixTime
{
    public long Seconds;
    public long Microseconds;

    public static UnixTime Now
    {
        get
        {
            TimeSpan localTime = DateTime.UtcNow - new DateTime(1970, 1, 1);
            // The fractional part of the seconds is scaled to microseconds. DateTime.UtcNow is UTC,
            // so the value has no local UTC offset.
            var ntpTime = new UnixTime() { Seconds = (long)localTime.TotalSeconds, Microseconds = (long)((localTime.TotalSeconds - (long)localTime.TotalSeconds) * 1000000) };
            return ntpTime;
        }
    }

    /// <summary>
    /// Adds the seconds to the epoch and then the microseconds as fractional milliseconds; for
    /// example, Seconds 1 and Microseconds 2500 add 1 s and 2.5 ms. The result has
    /// DateTimeKind.Unspecified.
    /// </summary>
    public DateTime ToDateTime()
    {
        var date = new DateTime(1970, 1, 1);
        date = date.AddSeconds((double)Seconds);
        return date.AddMilliseconds(Microseconds / 1000.0);
    }
}

/// <summary>
/// Keeps the per-source counters that ProcessPacket, UpdateSenderReport and ResetInterval update;
/// none of it is locked.
/// </summary>
public class RtpStatistics
{
    private readonly uint _ssrc;
    private uint _minSeq;          /* самый старый seq.no. */
    private bool _seqInitialized;               /* определять ли начальный seq.no.? */
    private uint _maxSeq;          /* самый новый seq.no. */
    private double _jitter;             /* оценочное отклонение */
    private UnixTime _lastArrival; /* время прибытия предыдущего пакета */
    /// <summary>
    /// The value -1 means that no transit has been recorded yet, so the first jitter sample gives a
    /// difference of zero.
    /// </summary>
    private int _lastTransit = -1;          /* разница во времени для предыдущего пакета */
    private uint _maxDelta;    /* максимальная дельта во времени */
    private uint _minDelta;    /* минимальная дельта во времени */
    private uint _intervalPackets;  /* пакетов получено */
    private uint _lastTimestamp; // метка у предыдущего пакета
    private UnixTime _burstStartTime;// время в начале пакетной серии
    private uint _burstStartTimestamp; // метка в начале пакетной серии 
    private int _receivedPackets;  // колличество пакетов в серии 
    private UnixTime _deltaAccumulator;// накопитель для ожидаемой дельты во времени 
    private uint _srNtp; // SenderReport NTP
    private uint _srRtp; // SenderReport RTP
    private UnixTime _srLocalTime;// SenderReport LocalTime
    private uint _intervalStartSeq; // позиция в пакетной серии


    public RtpStatistics(uint ssrc)
    {
        _ssrc = ssrc;
    }
    /// <summary>
    /// Колличество принятых пакетов
    /// </summary>
    public uint IntervalPackets { get { return _intervalPackets; } }
    /// <summary>
    /// Первый полученный счетчик пакетов
    /// </summary>
    public uint MinExtendedSequence { get { return _minSeq; } }
    /// <summary>
    /// Общее количество принятых пакетов
    /// </summary>
    public int ReceivedPackets { get { return _receivedPackets; } }
    /// <summary>
    /// Последний полученный счетчик пакетов
    /// </summary>
    public uint MaxExtendedSequence { get { return _maxSeq; } }
    /// <summary>
    /// Задержка
    /// </summary>
    public uint Jitter { get { return (uint)_jitter; } }
    /// <summary>
    /// SenderReply metric 
    /// </summary>
    public uint NtpSeconds { get { return _srNtp; } }
    /// <summary>
    /// SenderReply metric
    /// </summary>
    public uint NtpFraction { get { return _srRtp; } }
    /// <summary>
    /// SenderReply metric
    /// </summary>
    public UnixTime ArrivalTime { get { return _srLocalTime; } }
    public uint IntervalStartSequence { get { return _intervalStartSeq; } }
    /// <summary>
    /// Returns the SSRC that was passed to the constructor.
    /// </summary>
    public uint BaseSequence { get { return _ssrc; } }

    /// <summary>
    /// The first sequence number is stored with one cycle (0x10000) already added, so a late packet
    /// can move the extended value back one cycle without going below zero; for example, seq 7
    /// becomes 0x10007.
    /// </summary>
    private void InitSequence(uint seq)
    {
        _minSeq = 0x10000u + seq;
        _maxSeq = 0x10000u + seq;
        _seqInitialized = true;
    }

    /// <summary>
    /// True when b is ahead of a modulo 2^16: either b is larger by 1 to 32767, or b is smaller by
    /// more than 32768, which means the counter wrapped. For example, a = 65535 and b = 2 give s =
    /// -65533, so the result is true.
    /// </summary>
    private bool IsNewer(UInt16 a, UInt16 b)
    {
        int s = b - a;
        if (s > 0)
            return s < 32768;
        return s < 0 && s < -32768;
    }

    public void UpdateSenderReport(uint ntpSeconds, uint ntpFraction, uint rtpTimestamp)
    {
        // _srRtp holds the NTP fraction passed in, and NtpFraction returns that value.
        _srNtp = ntpSeconds;
        _srRtp = ntpFraction;
        _srLocalTime = UnixTime.Now;
        // Rebases the burst reference on the RTP timestamp and wall-clock time of the report, so
        // the next ProcessPacket moves forward from that point.
        _burstStartTimestamp = rtpTimestamp;
        // 2208988800 is the offset in seconds between the NTP and Unix epochs. The fraction is
        // scaled by 10^6/2^32 (15625/67108864) and rounded; for example, 0x80000000 becomes 500000
        // µs.
        _burstStartTime.Seconds = ntpSeconds - 2208988800;
        var microSec = ntpFraction * 15625.0 / 67108864.0;
        _burstStartTime.Microseconds = (uint)(microSec + 0.5);
    }
    /// <summary>
    /// Обновляет статистику на основании заголовка
    /// </summary>
    public void ProcessPacket(UInt16 seq, uint timestamp, int clockRate, bool updateJitter)
    {
        if (!_seqInitialized)
            InitSequence(seq);

        _intervalPackets++;

        // Counts all packets; unlike _intervalPackets, ResetInterval does not clear this count.
        _receivedPackets = ReceivedPackets + 1;

        // Splits the extended maximum into its low 16 bits and its cycle part.
        var s16SeqPrev = (ushort)(_maxSeq & 0xFFFFu);
        var high16Prev = _maxSeq & 0xFFFF0000u;
        var d = (uint)(seq - s16SeqPrev);
        uint newMax;

        // Forward case: with a previous value of 65535 (extended 0x1FFFF) and seq 2, d wraps above
        // 32768. One cycle is added and the new maximum becomes 0x20002; without a wrap, for
        // example 100 then 105, the cycle is kept.
        if (IsNewer(s16SeqPrev, seq))
        {
            if (d >= 32768)
                high16Prev += 0x10000u;

            newMax = high16Prev + seq;
            if (newMax > _maxSeq)
                _maxSeq = newMax;
        }
        else if (ReceivedPackets > 1)
        {
            // For example, a previous value of 2 in cycle 0x20000 and seq 65534 give d = 65532, so
            // one cycle is taken off and the result is 0x1FFFE.
            if ((int)d >= 32768)
                high16Prev -= 0x10000u;

            newMax = high16Prev + seq;
            if (newMax < _minSeq)
                _minSeq = newMax;
        }

        // длина пакетной серии
        var time = UnixTime.Now;
        // An all-zero _lastArrival means there was no earlier packet. The gap is in microseconds
        // and carries into seconds once per call.
        if (_lastArrival.Seconds != 0 || _lastArrival.Microseconds != 0)
        {
            var arrTime = (uint)(((time.Seconds - _lastArrival.Seconds) * 1000000) +
                                (time.Microseconds - _lastArrival.Microseconds));
            if (arrTime > _maxDelta)
                _maxDelta = arrTime;
            if (arrTime < _minDelta)
                _minDelta = arrTime;

            _deltaAccumulator.Microseconds += arrTime;
            if (_deltaAccumulator.Microseconds >= 1000000)
            {
                _deltaAccumulator.Seconds++;
                _deltaAccumulator.Microseconds -= 1000000;
            }
        }
        _lastArrival = time;

        // вычисление джиттера
        if (updateJitter && timestamp != _lastTimestamp)
        {
            // Arrival time in clock-rate units, with microseconds rounded to the nearest tick,
            // minus the RTP timestamp. For example, at 90000 Hz, 500000 µs adds (9e10+1e6)/2e6 =
            // 45000 ticks.
            int transit = (int)((clockRate * time.Seconds)
                                        + ((2 * clockRate * time.Microseconds + 1000000) / 2000000)
                                        - timestamp);
            if (_lastTransit == -1)
                _lastTransit = transit;
            var distant = transit - _lastTransit;
            _lastTransit = transit;
            if (distant < 0)
                distant = -distant;
            // This is an exponential average with gain 1/16. The unrounded value is kept between
            // packets, so fractional progress accumulates.
            _jitter = _jitter + ((distant - _jitter) / 16.0);
        }


        // An unset reference is seeded from this packet, so the first projection step is zero.
        if (_burstStartTime.Seconds == 0 && _burstStartTime.Microseconds == 0)
        {
            _burstStartTimestamp = timestamp;
            _burstStartTime = time;
        }
        // Moves the reference time forward by the RTP timestamp step in seconds. For example, at
        // 90000 Hz a step of 135000 is 1.5 s, so 10 s 700000 µs becomes 11 s 1200000 µs and then
        // carries to 12 s 200000 µs.
        var sinceFirst = (double)(timestamp - _burstStartTimestamp) / clockRate;

        uint sec, microsec;
        if (sinceFirst >= 0)
        {
            sec = (uint)(_burstStartTime.Seconds + sinceFirst);
            microsec = (uint)(_burstStartTime.Microseconds + (uint)(1000000 * (sinceFirst - (uint)sinceFirst)));
            if (microsec >= 1000000)
            {
                microsec -= 1000000;
                sec++;
            }
        }
        else
        {
            sinceFirst = -sinceFirst;
            sec = (uint)(_burstStartTime.Seconds - sinceFirst);
            microsec = (uint)(_burstStartTime.Microseconds - (uint)(1000000 * (sinceFirst - (uint)sinceFirst)));
            if ((int)microsec < 0)
            {
                microsec += 1000000;
                sec--;
            }
        }
        // The reference moves to this packet, so the next call only adds its own step.
        _burstStartTimestamp = timestamp;
        _burstStartTime.Seconds = sec;
        _burstStartTime.Microseconds = microsec;
        _lastTimestamp = timestamp;
    }
    /// <summary>
    /// Сбрасывает статистику о полученных в панном интервале пакетах
    /// </summary>
    public void ResetInterval()
    {
        // Records the current extended maximum as the start of the interval. _minSeq and
        // ReceivedPackets are left unchanged.
        _intervalPackets = 0;
        _intervalStartSeq = _maxSeq;
    }
}
