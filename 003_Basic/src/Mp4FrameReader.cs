/*
 * Builds per-track sample tables from an MP4 box tree, then reads video samples one at a time,
 * rewriting their length-prefixed NAL units as start-code-delimited data. The constructor parses
 * the boxes through IsoFile over a BoxStream. LoadSamples walks each track and combines the timing
 * runs, chunk mapping, sample sizes, chunk offsets and sync-sample list into Sample lists. It must
 * run before DurationSeconds, GetSampleTimestamps, ReadFrame or WaitForFrame, which all read
 * _videoSamples. ReadFrame reuses one Frame and one ByteBuffer, so each call overwrites the frame
 * returned by the previous one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class Mp4FrameReader : IDisposable, IFrameStream
{
    private readonly Stream _stream;
    private List<Sample> _audioSamples;
    private int _audioSampleIndex;
    private SampleBox _avcConfig;

    private int _videoSampleIndex;
    private List<Sample> _videoSamples;
    private readonly IsoFile _isoFile;
    private bool _samplesLoaded;

    private readonly ByteBuffer _buffer = new ByteBuffer(10);
    private readonly Frame _frame = new Frame();


    internal Mp4FrameReader(Stream stream)
    {
        _stream = stream;
        var reader = new BoxStream(_stream);
        _isoFile = new IsoFile(reader);
    }

    public List<Box2> RootBoxes
    {
        get { return _isoFile._JFewRu4ixjb1xqssQQMjC97jfkj; }
    }

    internal void LoadSamples()
    {
        // The flag is set before parsing starts, so a second call returns at once even if the
        // first call threw partway.
        if (_samplesLoaded)
            return;
        _samplesLoaded = true;
        foreach (var trak in _isoFile._NMFg4ToYmNWc6WINkoLSuxM8l7d._n6p3nhHe5V0XOKpwhS73btkbtBb._PKzAhZYiyFwFSMOT9jOxT3xcLE2())
        {
            var tkhdBox = (TrackHeaderBox)trak.Children.SingleOrDefault(mdia => mdia is TrackHeaderBox);
            var mdiaBox = (MediaBox)trak.Children.SingleOrDefault(mdia => mdia is MediaBox);
            // A track lacking the media, information or sample table box is skipped and
            // contributes no samples.
            if (mdiaBox == null)
                continue;
            var mdhdBox = (MediaHeaderBox)mdiaBox.Children.SingleOrDefault(mdhd => mdhd is MediaHeaderBox);
            var minfBox = (MediaInformationBox)mdiaBox.Children.SingleOrDefault(minf => minf is MediaInformationBox);
            if (minfBox == null)
                continue;
            var stblBox = (SampleTableBox)minfBox.Children.SingleOrDefault(stbl => stbl is SampleTableBox);
            if (stblBox == null)
                continue;

            var avcCBox = (AvcSampleEntry)((_0iSH3UXC9g623vd863VgDpecUOd)stblBox.Children.SingleOrDefault(stsd => stsd is _0iSH3UXC9g623vd863VgDpecUOd)).Children.SingleOrDefault(avc1 => avc1 is AvcSampleEntry);
            if (avcCBox != null)
                _avcConfig = (SampleBox)avcCBox.Children.SingleOrDefault(avcc => avcc is SampleBox);

            var sttsBox = (SampleToChunkBox)stblBox.Children.SingleOrDefault(stts => stts is SampleToChunkBox);
            var stscBox = (PageLocator)stblBox.Children.SingleOrDefault(stsc => stsc is PageLocator);
            var stszBox = (SampleSizeBox)stblBox.Children.SingleOrDefault(stsz => stsz is SampleSizeBox);
            var stcoBox = (ChunkOffsetBox)stblBox.Children.SingleOrDefault(stco => stco is ChunkOffsetBox);
            var stssBox = (SyncSampleBox)stblBox.Children.SingleOrDefault(stss => stss is SyncSampleBox);

            int sampleCount = stszBox.Entries.Count;
            int chunkCount = stcoBox._hrlK9SPL54MWkL7XHaNv1xcRxlh.Count;

            var timestamps = new List<TimeSpan>(sampleCount);
            long duration = 0;
            foreach (var stts in sttsBox.Runs)
                for (int i = 0; i < stts.SampleCount; i++)
                {
                    // Timing runs may describe more samples than the size table holds; the extra
                    // timestamps are dropped.
                    if (timestamps.Count >= sampleCount)
                        break;
                    // Each timestamp is the running sum of earlier deltas divided by the media
                    // header's divisor, e.g. delta 512 over 12800 gives steps of 0.04 s.
                    timestamps.Add(TimeSpan.FromSeconds(duration / (double)mdhdBox._GGHW5fsxpFVhegc01YbpcBjBHRi));
                    duration += stts.SampleDelta;
                }

            int stszIdx = 0;
            var frames = new List<Sample>(sampleCount);
            for (int chunkIdx = 0; chunkIdx < chunkCount; chunkIdx++)
            {
                // Picks the entry with the largest Major not above the 1-based chunk number. With
                // entries at Major 1 and 3, chunks 1 and 2 use the first and chunk 3 onward uses
                // the second.
                var stsc = stscBox._hrlK9SPL54MWkL7XHaNv1xcRxlh.OrderByDescending(entry => entry.Major).First(entry => chunkIdx + 1 >= entry.Major);
                long offset = stcoBox._hrlK9SPL54MWkL7XHaNv1xcRxlh[chunkIdx];
                if (stszBox.Entries.Count != 0)
                {
                    // Minor gives how many consecutive samples this chunk holds; they lie back to
                    // back from the chunk's offset.
                    for (uint sampleIdx = 0; sampleIdx < stsc.Minor; sampleIdx++)
                    {
                        if (stszIdx >= stszBox.Entries.Count || stszIdx >= timestamps.Count)
                            break;
                        var ts = timestamps[stszIdx];
                        var length = stszBox.Entries[stszIdx];
                        var framePos = new Sample
                        {
                            Size = length,
                            Offset = offset,
                            Timestamp = ts,
                            IsKeyFrame = stssBox != null && stssBox.ContainsEntry((uint)(stszIdx + 1)),
                        };
                        frames.Add(framePos);
                        if (stszIdx == stszBox.Entries.Count)
                            break;
                        offset += stszBox.Entries[stszIdx];
                        stszIdx++;
                    }
                }
            }
            // A track whose header field is 0 fills the video list, any other value fills the
            // audio list; a later track of the same kind replaces an earlier one.
            if (tkhdBox._6UzIqLPA7xv5NzjiVej5GtEGyRd == 0)
                _videoSamples = frames;
            else
                _audioSamples = frames;
        }
    }

    private class Sample
    {
        public long Size;
        public long Offset;
        public TimeSpan Timestamp;
        public bool IsKeyFrame;
    }

    public double DurationSeconds
    {
        // This is the start time of the last video sample, so it leaves out that sample's own
        // duration; Last throws on an empty list.
        get { return _videoSamples.Last().Timestamp.TotalSeconds; }
    }


    public TimeSpan[] GetSampleTimestamps()
    {
        return _videoSamples.Select(x => x.Timestamp).ToArray();
    }

    public Basic.Parsing.ContentLevel.ReadFrameStatus ReadFrame(out Frame result)
    {
        result = null;
        _frame._v8jwfcs3l0wbx8CfwCPcGDaIdfYA = TimeSpan.MinValue;
        // At the end the frame's timestamp stays at MinValue and result is null.
        if (_videoSampleIndex == _videoSamples.Count)
            return Basic.Parsing.ContentLevel.ReadFrameStatus.EndOfFile;
        var frame = _videoSamples[_videoSampleIndex];

        _frame._v8jwfcs3l0wbx8CfwCPcGDaIdfYA = frame.Timestamp;
        if (frame.IsKeyFrame)
        {
            // Each key frame is preceded by the first header entry and first trailer entry of the
            // stored configuration, each behind a start code.
            var configA = _avcConfig.HeaderEntries[0];
            var configB = _avcConfig.TrailerEntries[0];
            _buffer.Write(StartCode._duZoMHheikIaNRwVrvMl5hC92h, 0, StartCode._duZoMHheikIaNRwVrvMl5hC92h.Length);
            _buffer.Write(configA, 0, configA.Length);
            _buffer.Write(StartCode._duZoMHheikIaNRwVrvMl5hC92h, 0, StartCode._duZoMHheikIaNRwVrvMl5hC92h.Length);
            _buffer.Write(configB, 0, configB.Length);
        }


        _stream.Seek(frame.Offset, SeekOrigin.Begin);
        var chunkReader = new NalLengthReader();
        var length = frame.Size;
        byte[] data = new byte[1024];
        // Each pass reads a 4-byte length, then that many bytes. For a 30-byte sample with units
        // of 10 and 12 bytes, 30 falls to 16, then to 0.
        while (length > 4)
        {
            StreamExtensions.ReadFully(_stream, data, 0, 4);
            var len = chunkReader._Un68S62HfMEDezV3i3QarVLxTud(data, 0);
            if (len < 0 || len > length - 4)
                throw new InvalidDataException("NAL unit length exceeds the sample size.");
            _buffer.Write(StartCode._duZoMHheikIaNRwVrvMl5hC92h, 0, StartCode._duZoMHheikIaNRwVrvMl5hC92h.Length);
            // The scratch buffer starts at 1024 bytes and only grows, so it is reused across units
            // and calls.
            if (data.Length < len)
                data = new byte[len];
            StreamExtensions.ReadFully(_stream, data, 0, len);
            _buffer.Write(data, 0, len);
            length -= 4 + len;
        }
        _frame._bJJeRcDzVKghOOTDitPuku9uzwn = _buffer.TakeChunk();
        _videoSampleIndex++;
        result = _frame;
        return Basic.Parsing.ContentLevel.ReadFrameStatus.Success;
    }


    public void WaitForFrame(TimeSpan position)
    {
        // Position zero leaves the read index where it is.
        if (position == TimeSpan.Zero)
            return;
        var iFrames = _videoSamples.Where(x => x.IsKeyFrame);
        // Seeks to the last key frame at or before position; Last throws if there is none.
        _videoSampleIndex = _videoSamples.IndexOf(iFrames.Last(x => position >= x.Timestamp));
    }

    public void Dispose()
    {
        // The reader owns the stream it was given and closes it here.
        _stream.Close();
    }
}
