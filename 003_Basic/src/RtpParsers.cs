/*
 * Tracks receive statistics for one RTP source, identified by its SSRC. ProcessPacket is called
 * once per packet. It extends 16-bit sequence numbers into a 32-bit range and records the gaps
 * between arrivals. It also updates an interarrival jitter estimate and moves a reference that
 * maps RTP timestamps to wall-clock time. UpdateSenderReport stores sender-report NTP values and
 * re-anchors that reference, and ResetInterval starts a new counting interval. UnixTime2 holds
 * seconds and microseconds since the Unix epoch, and its all-zero default marks a time that has
 * not been set.
 */
using System;

public struct UnixTime2
{
    public long Seconds;
    public long Microseconds;

    public static UnixTime2 Now
    {
        get
        {
            // UTC time is measured from the epoch, so values do not depend on the machine's
            // time zone offset.
            TimeSpan time = DateTime.UtcNow - new DateTime(1970, 1, 1);

            // The microseconds are the truncated fractional part of the elapsed seconds, so
            // 12.3456789 s gives Seconds 12 and Microseconds 345678.
            return new UnixTime2()
            {
                Seconds = (long)time.TotalSeconds,
                Microseconds = (long)((time.TotalSeconds - (long)time.TotalSeconds) * 1000000)
            };
        }
    }

    public DateTime ToDateTime()
    {
        DateTime epoch = new DateTime(1970, 1, 1);
        return epoch.AddSeconds((double)this.Seconds).AddMilliseconds(this.Microseconds / 1000d);
    }
}

public class RtpSourceStatistics
{
    readonly uint ssrc;

    /// <summary>
    /// Extended sequence numbers keep a cycle count in the upper 16 bits and the sequence in the
    /// lower 16 bits.
    /// </summary>
    uint min_seq;
    bool seq_initialized;
    uint max_seq;
    double jitter;
    UnixTime2 _prev_arrival_time;
    /// <summary>
    /// The value -1 marks that no transit sample has been taken yet.
    /// </summary>
    int prev_transit = -1;
    uint max_delta;
    uint min_delta;
    /// <summary>
    /// Counts packets since the last ResetInterval. The consecutive field counts every packet and
    /// is never reset.
    /// </summary>
    uint received;
    uint _last_marked_RTP_timestamp;

    /// <summary>
    /// Pairs an RTP timestamp with the wall-clock time it maps to. A sender report or the first
    /// packet sets the pair, and each packet then moves it forward.
    /// </summary>
    UnixTime2 _reference_time;
    uint _reference_RTP_timestamp;
    int consecutive;
    UnixTime2 _elapsed_time;

    uint sr_ntp_sec;
    uint sr_ntp_fraq;
    UnixTime2 _last_sender_report_time;
    uint base_seq;

    public RtpSourceStatistics(uint ssrc)
    {
        this.ssrc = ssrc;
    }

    public uint ReceivedPackets
    {
        get
        {
            return received;
        }
    }

    public uint MinSequence
    {
        get
        {
            return min_seq;
        }
    }

    public int ConsecutiveSequence
    {
        get
        {
            return consecutive;
        }
    }

    public uint MaxSequence
    {
        get
        {
            return max_seq;
        }
    }

    /// <summary>
    /// Jitter is kept as a double, and this property truncates it toward zero.
    /// </summary>
    public uint Jitter
    {
        get
        {
            return (uint)jitter;
        }
    }

    public uint NtpSeconds
    {
        get
        {
            return sr_ntp_sec;
        }
    }

    public uint NtpFraction
    {
        get
        {
            return sr_ntp_fraq;
        }
    }

    public UnixTime2 LastSenderReportTime
    {
        get
        {
            return _last_sender_report_time;
        }
    }

    public uint BaseSequence
    {
        get
        {
            return base_seq;
        }
    }

    public uint Ssrc
    {
        get
        {
            return ssrc;
        }
    }

    void init_seq(uint seq)
    {
        // Setting bit 16 starts counting at cycle 1, so seq 100 becomes 65636, which leaves room
        // for one backward cycle step in ProcessPacket.
        min_seq = 65536 | seq;
        max_seq = 65536 | seq;
        seq_initialized = true;
    }

    /// <summary>
    /// Compares sequence numbers modulo 65536 and is true only when rhs is 1 to 32767 ahead of lhs.
    /// For example, lhs 65530 and rhs 5 give delta -65525, which is true, while equal values are
    /// false.
    /// </summary>
    bool less_ushort(ushort lhs, ushort rhs)
    {
        int delta = rhs - lhs;

        bool less;
        if (delta > 0)
        {
            // rhs is greater by less than 32 768.
            less = delta < 32768;
        }
        else
        {
            // rhs is less than lhs by more than 32 768.
            less = (delta < 0) ? (delta < -32768) : false;
        }

        return less;
    }

    public void UpdateSenderReport(uint ntp_sec, uint ntp_fraq, uint rtp_timestamp)
    {
        sr_ntp_sec = ntp_sec;
        sr_ntp_fraq = ntp_fraq;
        _last_sender_report_time = UnixTime2.Now;
        _reference_RTP_timestamp = rtp_timestamp;
        // 2208988800 is the number of seconds between the NTP epoch of 1900 and the Unix epoch of
        // 1970.
        _reference_time.Seconds = ntp_sec - 2208988800u;

        // Convert fraq-notation to microseconds
        var double_fractions = ntp_fraq * 15625.0 / 67108864.0;
        // The factor 15625/67108864 equals 1000000/2^32, so a fraction of 0x80000000 gives 500000
        // µs after rounding to the nearest value.
        _reference_time.Microseconds = (uint)(double_fractions + 0.5);
    }

    public void ProcessPacket(ushort received_seq, uint rtp_timestamp, int clock_rate, bool mark)
    {
        if (!this.seq_initialized)
        {
            this.init_seq(received_seq);
        }

        received++;

        consecutive++;

        /*
         * Estimate for extended highest sequence number received, accounting
         * for wrapping. Note that this code does not explicitly deal with
         * receiving two packets with the same sequence number (duplicates).
         */
        uint cur = this.max_seq & 65535u;
        // The cycle is the upper half of max_seq, and diff is the unsigned, wrapping distance from
        // its lower half.
        uint cycle = this.max_seq & 4294901760u;
        uint diff = (uint)received_seq - cur;
        if (less_ushort((ushort)cur, received_seq))
        {
            // A packet that is ahead but numerically smaller means the sequence has wrapped. For
            // example, cur 65530 and received 5 give a diff of about 4.29e9, which moves the cycle
            // up by one. max_seq only ever grows.
            if (diff >= 0x8000)
            {
                cycle += 0x10000;
            }
            uint maybe_unwrapped = cycle | received_seq;
            if (maybe_unwrapped > this.max_seq)
            {
                this.max_seq = maybe_unwrapped;
            }
        }
        else if (ConsecutiveSequence > 1)
        {
            // A late packet that is numerically far above cur belongs to the previous cycle. For
            // example, cur 3 and received 65534 make diff 65531, so the cycle steps back, and the
            // result may lower min_seq.
            if ((int)diff >= 0x8000)
            {
                cycle -= 0x10000;
            }
            uint maybe_gap = cycle | received_seq;
            if (maybe_gap < this.min_seq)
            {
                this.min_seq = maybe_gap;
            }
        }

        var current_time = UnixTime2.Now;
        // Arrival gaps are in microseconds and are skipped for the first packet, because the
        // previous arrival time is still all zero.
        if (_prev_arrival_time.Seconds != 0 || _prev_arrival_time.Microseconds != 0)
        {
            uint arrival_delta = (uint)((current_time.Seconds - _prev_arrival_time.Seconds) * 1000000 + current_time.Microseconds - _prev_arrival_time.Microseconds);
            if (arrival_delta > this.max_delta)
            {
                this.max_delta = arrival_delta;
            }
            if (arrival_delta < this.min_delta)
            {
                this.min_delta = arrival_delta;
            }
            _elapsed_time.Microseconds += arrival_delta;
            if (_elapsed_time.Microseconds >= 1000000L)
            {
                _elapsed_time.Seconds++;
                _elapsed_time.Microseconds -= 1000000L;
            }
        }
        _prev_arrival_time = current_time;

        // Jitter is updated only for marked packets whose timestamp differs from the previous
        // packet's timestamp, because _last_marked_RTP_timestamp is set on every call.
        if (mark && rtp_timestamp != _last_marked_RTP_timestamp)
        {
            // Converts arrival time to clock-rate units, rounding the microsecond part half up,
            // and subtracts the RTP timestamp. At 90000 Hz, 500000 µs gives 45000.5, which becomes
            // 45000.
            int transit = (int)((uint)(clock_rate * current_time.Seconds) + (uint)((2.0 * clock_rate * current_time.Microseconds + 1e6) / 2e6) - rtp_timestamp);
            if (prev_transit == -1)
            {
                prev_transit = transit;
            }

            // Uses the absolute change in transit. With jitter 0 and a change of 160, the update
            // below gives 0.0625 × 160 = 10.
            int transit_delta = transit - prev_transit;
            prev_transit = transit;
            if (transit_delta < 0)
            {
                transit_delta = -transit_delta;
            }

            // Running estimate with gain 1/16, kept at full precision between steps.
            this.jitter = jitter + 0.0625 * (transit_delta - jitter);
        }

        // With no sender report and no earlier packet, the first packet anchors the reference to
        // its own arrival time.
        if (_reference_time.Seconds == 0 && _reference_time.Microseconds == 0)
        {
            _reference_RTP_timestamp = rtp_timestamp;
            _reference_time = current_time;
        }

        // The difference is read as signed before the division, so a timestamp earlier than the
        // reference gives a negative value.
        double time_diff = (double)(int)(rtp_timestamp - _reference_RTP_timestamp) / clock_rate;

        uint seconds;
        uint microseconds;
        // Adds the offset and carries microseconds. For example, a reference of 100 s 900000 µs
        // plus 0.2 s gives 1100000 µs, which becomes 101 s 100000 µs.
        if (time_diff >= 0)
        {
            seconds = (uint)(_reference_time.Seconds + time_diff);
            microseconds = (uint)(_reference_time.Microseconds + (uint)((time_diff - (uint)time_diff) * 1000000));
            if (microseconds >= 1000000)
            {
                microseconds -= 1000000;
                seconds++;
            }
        }
        else
        {
            time_diff = -time_diff;

            seconds = (uint)(_reference_time.Seconds - time_diff);
            microseconds = (uint)(_reference_time.Microseconds - (uint)((time_diff - (uint)time_diff) * 1000000));
            // Reading the unsigned value as signed shows when the subtraction went below zero, and
            // one second is borrowed in that case.
            if ((int)microseconds < 0)
            {
                microseconds += 1000000;
                seconds--;
            }
        }

        // The reference moves to this packet, so the next packet's offset is measured from this
        // one.
        _reference_RTP_timestamp = rtp_timestamp;
        _reference_time.Seconds = seconds;
        _reference_time.Microseconds = microseconds;
        _last_marked_RTP_timestamp = rtp_timestamp;
    }

    /// <summary>
    /// Starts a new interval. ReceivedPackets restarts at zero, and BaseSequence takes the current
    /// MaxSequence, so their difference counts the sequence span since the reset.
    /// </summary>
    public void ResetInterval()
    {
        received = 0;
        base_seq = max_seq;
    }
}
