/*
 * Reassembles video frames delivered in pieces, and cuts key-frame buffers into pieces at a sync
 * byte sequence. Append keeps parts in an instance list with a running byte total until a part
 * marked complete arrives, then concatenates them in arrival order and resets. The three static
 * split methods share one scan: locate the sync sequence with ByteSearch.IndexOf, then copy from
 * each occurrence up to the next one or to the end of the buffer. They differ in how the final
 * piece is handled and in whether a leading zero byte is added.
 */
using System;
using System.Collections.Generic;
using StreamHelpers;

namespace CameraStreaming
{
    public class FrameAssembler
    {
        /// <summary>
        /// Sum of the lengths of the stored parts, used both for the size cap and for the size of
        /// the joined array.
        /// </summary>
        private long _totalLength;
        private List<byte[]> _frameParts = new();

        public FrameAssembler()
        {

        }
        /// <summary>
        /// Drops any partial frame; Append calls it after returning a frame and when the size cap
        /// is exceeded.
        /// </summary>
        public void Reset()
        {
            _frameParts.Clear();
            _totalLength = 0;
        }

        public byte[] Append(
                 byte[] framePart,
                 bool completeFrame)
        {
            byte[]? result = null;
            // A null part returns null and leaves the buffered parts untouched.
            if (framePart is null)
            {
                return null;
            }

            _frameParts.Add(framePart);
            _totalLength += framePart.Length;
            // Example: parts of 3 and 5 bytes, with the second flagged complete, yield one 8-byte
            // array holding the 3 bytes and then the 5.
            if (completeFrame)
            {
                result = new byte[_totalLength];
                int offset = 0;
                foreach (var part in _frameParts)
                {
                    Buffer.BlockCopy(
                          part,
                          0,
                          result,
                          offset,
                          part.Length);
                    offset += part.Length;
                }
                Reset();
                return result;
            }
            else
            {
                // 41943040 bytes is 40 MiB. An unfinished frame beyond that is discarded and the
                // next part starts a new one, while this call still returns null.
                if (_totalLength > 41943040)
                {
                    Reset();
                }
            }
            return null;
        }

        //code 0xB6 = 182 SYNC_CODE + code 0x0XXXXXXX(other code) 
        //this reason for signal about problem in stream data - new videoframe
        //this approach is dangerous for corrupted videostream 
        public static List<byte[]> SplitOnMarkerWithTerminator(
                 byte[] keyFrame,
                 byte[] syncCode)
        {
            // Each piece starts at a sync occurrence and includes it; null or empty input gives an
            // empty list.
            var resultList = new List<byte[]>(4);

            if (keyFrame is null ||
                syncCode is null ||
                keyFrame.Length < 1 ||
                syncCode.Length < 1)
            {
                return resultList;
            }

            int startIndex = ByteSearch.IndexOf(keyFrame, syncCode, 0, keyFrame.Length);
            while (startIndex >= 0)
            {
                // A sync sequence at the very end, with no byte after it, ends the scan without
                // adding a piece.
                if (startIndex + syncCode.Length >= keyFrame.Length)
                {
                    break;
                }
                // When the byte after the sync sequence is 182 (0xB6), everything from here to the
                // end becomes the last piece. Example: sync 00 00 01 at index 0 followed by B6
                // returns the whole buffer as one piece.
                if (keyFrame[startIndex + syncCode.Length] == 182)
                {
                    var piece = new byte
                                  [keyFrame.Length - startIndex];
                    Buffer.BlockCopy(
                          keyFrame,
                          startIndex,
                          piece,
                          0,
                          piece.Length);
                    resultList.Add(piece);
                    break;
                }

                // The next search starts just past the current sync sequence, so endIndex > 0
                // separates a further occurrence from a failed search.
                var endIndex = ByteSearch.IndexOf(
                                   keyFrame,
                                   syncCode,
                                   startIndex + syncCode.Length,
                                   keyFrame.Length - startIndex - syncCode.Length);
                if (endIndex > 0)
                {
                    var piece = new byte[endIndex - startIndex];
                    Buffer.BlockCopy(
                          keyFrame,
                          startIndex,
                          piece,
                          0,
                          piece.Length);
                    resultList.Add(piece);
                }
                else
                {
                    // With no further occurrence, the tail becomes the last piece and the negative
                    // endIndex ends the loop.
                    var piece = new byte[keyFrame.Length - startIndex];
                    Buffer.BlockCopy(
                          keyFrame,
                          startIndex,
                          piece,
                          0,
                          piece.Length);
                    resultList.Add(piece);
                }
                startIndex = endIndex;
            }
            return resultList;
        }

        public static List<byte[]> SplitOnDelimiter(
                 byte[] keyFrame,
                 byte[] syncCode)
        {
            var resultList = new List<byte[]>(4);

            if (keyFrame is null ||
                syncCode is null ||
                keyFrame.Length < 1 ||
                syncCode.Length < 1)
            {
                return resultList;
            }

            int startIndex = ByteSearch.IndexOf(keyFrame, syncCode, 0, keyFrame.Length);
            while (startIndex >= 0)
            {
                if (startIndex + syncCode.Length > keyFrame.Length)
                {
                    break;
                }

                var endIndex = ByteSearch.IndexOf(
                                   keyFrame,
                                   syncCode,
                                   startIndex + syncCode.Length,
                                   keyFrame.Length - startIndex - syncCode.Length);
                if (endIndex > 0)
                {
                    var piece = new byte[endIndex - startIndex];
                    Buffer.BlockCopy(
                          keyFrame,
                          startIndex,
                          piece,
                          0,
                          piece.Length);
                    resultList.Add(piece);
                }
                else if (startIndex == 0)
                {
                    resultList.Add(keyFrame);
                }
                else
                {
                    var piece = new byte[keyFrame.Length - startIndex];
                    Buffer.BlockCopy(
                          keyFrame,
                          startIndex,
                          piece,
                          0,
                          piece.Length);
                    resultList.Add(piece);
                }
                startIndex = endIndex;
            }
            return resultList;
        }

        public static List<byte[]> SplitOnDelimiterPadded(
               byte[] keyFrame,
               byte[] syncCode)
        {
            var resultList = new List<byte[]>(4);

            if (keyFrame is null ||
                syncCode is null ||
                keyFrame.Length < 1 ||
                syncCode.Length < 1)
            {
                return resultList;
            }

            int startIndex = ByteSearch.IndexOf(keyFrame, syncCode, 0, keyFrame.Length);
            while (startIndex >= 0)
            {
                if (startIndex + syncCode.Length > keyFrame.Length)
                {
                    break;
                }

                var endIndex = ByteSearch.IndexOf(
                                   keyFrame,
                                   syncCode,
                                   startIndex + syncCode.Length,
                                   keyFrame.Length - startIndex - syncCode.Length);
                if (endIndex > 0)
                {
                    // Each piece is one byte longer than its span and the data is copied at offset
                    // 1, which leaves a zero byte in front. Example: occurrences at 0 and 6 give a
                    // first piece of 7 bytes: a 0, then input bytes 0 to 5.
                    var piece = new byte[endIndex - startIndex + 1];
                    Buffer.BlockCopy(
                          keyFrame,
                          startIndex,
                          piece,
                          1,
                          piece.Length - 1);
                    resultList.Add(piece);
                }
                else
                {
                    // The last piece gets the same leading zero, even when its occurrence is at
                    // index 0.
                    var piece = new byte[
                                    keyFrame.Length - startIndex + 1];
                    Buffer.BlockCopy(
                          keyFrame,
                          startIndex,
                          piece,
                          1,
                          piece.Length - 1);
                    resultList.Add(piece);
                }
                startIndex = endIndex;
            }
            return resultList;
        }
    }
}
