/*
 * Reads a byte stream into the inherited buffer and returns one block per call, found between a
 * start marker and an end marker. A two-state scan (SeekingStart, then SeekingEnd) moves a window,
 * given by ScanOffset and BytesToScan, over DataBuffer. When fewer bytes than the longest marker
 * remain, the buffer is compacted and up to 102400 more bytes are read. Border decides whether the
 * start and end markers are kept in the returned block. Scan state persists between calls, so each
 * call continues where the previous one stopped.
 */
using System;
using System.IO;
using StreamHelpers;
using MideDor.DevCon.CNB.Basic.Parser;


namespace CameraStreaming
{
    public class MarkerDelimitedStreamReader : StreamReaderBase
    {
        protected byte[] StartMarker;
        protected byte[] EndMarker;
        protected IncomingBorder Border;
        protected bool SeekingStart;
        protected bool SeekingEnd;
        protected int StartIndex;
        protected int EndIndex;

        public MarkerDelimitedStreamReader(
                Stream Stream,
                byte[] headerBorder,
                byte[] trailerBorder,
                IncomingBorder borderType) :
                base(Stream)
        {
            // Scanning proceeds only while more than this many bytes are left in the window; fewer
            // bytes trigger a refill.
            MarkerLength = Math.Max(
                               headerBorder.Length,
                               trailerBorder.Length);
            StartMarker = headerBorder;
            EndMarker = trailerBorder;
            Border = borderType;

            SeekingStart = true;
            SeekingEnd = false;

            // -1 means no start marker is held in the buffer, and the compaction steps test for
            // this.
            StartIndex = -1;
            EndIndex = -1;
        }

        public override byte[] ReadBetweenMarkers()
        {
            byte[]? result = null;
            bool lastCase = false;

            while (result is null)
            {
                if (BytesToScan > MarkerLength)
                {
                    if (SeekingStart)
                    {
                        StartIndex = ByteSearch.IndexOf(
                                                DataBuffer,
                                                StartMarker,
                                                ScanOffset,
                                                BytesToScan);
                        if (StartIndex == -1)
                        {
                            // When no start marker is found, only the last marker-length bytes
                            // stay in the window, so a marker split across two reads can still be
                            // matched after the refill.
                            ScanOffset = DataLength - StartMarker.Length;
                            BytesToScan = DataLength - ScanOffset;
                        }
                        else
                        {
                            // A start marker that ends exactly at the end of the data is moved to
                            // the front and the bytes before it are dropped, which frees room for
                            // the read that must follow.
                            if (StartIndex + StartMarker.Length == DataLength)
                            {
                                Buffer.BlockCopy(
                                        DataBuffer,
                                        StartIndex,
                                        DataBuffer,
                                        0,
                                        StartMarker.Length);
                                StartIndex = 0;
                                DataLength = StartMarker.Length;
                            }

                            // The end search begins right after the start marker; continue
                            // re-checks the window size before that search runs.
                            ScanOffset = StartIndex + StartMarker.Length;
                            BytesToScan = DataLength - ScanOffset;

                            SeekingStart = false;
                            SeekingEnd = true;
                            continue;
                        }
                    }

                    if (SeekingEnd)
                    {
                        EndIndex = ByteSearch.IndexOf(
                                                DataBuffer,
                                                EndMarker,
                                                ScanOffset,
                                                BytesToScan);
                        if (EndIndex == -1)
                        {
                            // When no end marker is found, the tail stays in the window and
                            // lastCase is set, so a compaction resumes the end search from that
                            // tail instead of rescanning the whole block.
                            ScanOffset = DataLength - EndMarker.Length;
                            BytesToScan = DataLength - ScanOffset;
                            lastCase = true;
                        }
                        else
                        {
                            // The next start search begins at the end marker itself, so when both
                            // markers are the same bytes, one marker closes a block and opens the
                            // next.
                            ScanOffset = EndIndex;
                            BytesToScan = DataLength - ScanOffset;

                            SeekingStart = true;
                            SeekingEnd = false;

                            int size;
                            // Example with a 4-byte start marker at 10 and a 2-byte end marker at
                            // 30: NoBorders copies 16 bytes from 14, First copies 20 from 10, Last
                            // copies 18 from 14, and Both copies 22 from 10.
                            switch (Border)
                            {
                                case IncomingBorder.NoBorders:
                                    size = EndIndex - (StartIndex +
                                                          StartMarker.Length);
                                    result = new byte[size];
                                    Buffer.BlockCopy(
                                            DataBuffer,
                                            StartIndex + StartMarker.Length,
                                            result,
                                            0,
                                            size);
                                    break;

                                case IncomingBorder.First:
                                    size = EndIndex - StartIndex;
                                    result = new byte[size];
                                    Buffer.BlockCopy(
                                            DataBuffer,
                                            StartIndex,
                                            result,
                                            0,
                                            size);
                                    break;

                                case IncomingBorder.Last:
                                    size = EndIndex +
                                           EndMarker.Length -
                                           (StartIndex + StartMarker.Length);
                                    result = new byte[size];
                                    Buffer.BlockCopy(
                                            DataBuffer,
                                            StartIndex + StartMarker.Length,
                                            result,
                                            0,
                                            size);
                                    break;

                                case IncomingBorder.Both:
                                    size = EndIndex +
                                           EndMarker.Length -
                                           StartIndex;
                                    result = new byte[size];
                                    Buffer.BlockCopy(
                                            DataBuffer,
                                            StartIndex,
                                            result,
                                            0,
                                            size);
                                    break;
                                default:
                                    break;
                            }

                            StartIndex = EndIndex = -1;

                            // Leaves the loop right after a match, so a Border value not listed
                            // above makes the call return null.
                            break;
                        }
                    }
                }

                if (BytesToScan <= MarkerLength)
                {
                    // A block in progress that does not start at index 0 is shifted to the front,
                    // but only when fewer than 102400 bytes are free. The scan then resumes after
                    // the start marker or, with lastCase, from the tail.
                    if (StartIndex > 0 &&
                        (BufferSize - DataLength) < 102400)
                    {
                        Buffer.BlockCopy(
                                DataBuffer,
                                StartIndex,
                                DataBuffer,
                                0,
                                DataLength - StartIndex);

                        DataLength = DataLength - StartIndex;
                        StartIndex = 0;

                        if (lastCase)
                        {
                            ScanOffset = DataLength - EndMarker.Length;
                        }
                        else
                        {
                            ScanOffset = StartMarker.Length;
                        }
                        BytesToScan = DataLength - ScanOffset;
                        lastCase = false;
                    }

                    // With no block in progress, the bytes before ScanOffset are discarded under
                    // the same free-space condition.
                    if (StartIndex == -1 &&
                        (BufferSize - DataLength) < 102400)
                    {
                        Buffer.BlockCopy(
                                DataBuffer,
                                ScanOffset,
                                DataBuffer,
                                0,
                                DataLength - ScanOffset);

                        DataLength = DataLength - ScanOffset;
                        ScanOffset = 0;
                        BytesToScan = DataLength - ScanOffset;
                    }

                    // A read that returns zero or less ends the loop, and the call returns null.
                    if (ReadFromStream(102400) <= 0)
                    {
                        break;
                    }
                }
            }
            return result;
        }
    }
}
