/*
 * Joins received chunks into one packet and cuts byte buffers at a marker sequence. An instance
 * collects chunks until the caller marks the last one, then copies them into a single array and
 * starts over. A running total discards the collection once it passes a 40 MiB cap. The static
 * splitters find markers with ByteArrayExtentions.IndexOf and return copies of each
 * marker-to-marker span. They keep no state, and they return an empty list when either array is
 * null or empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    /// <summary>
    /// Класс умеет консолидировать фреймы.
    /// </summary>
    public class JpegFrameSplitter
    {
        /// <summary>
        /// 40 MiB, which is 41,943,040 bytes. The cap is checked only for chunks that do not
        /// complete a packet.
        /// </summary>
        private const long MaxPacketSize = 1024*1024*40;
        /// <summary>
        /// Sum of the lengths of the arrays in chunks. It lets the packet be allocated in one step
        /// and lets the cap be checked without rescanning the chunks.
        /// </summary>
        private long totalLength;
        private List<byte[]> chunks = new List<byte[]>();

        /// <summary>
        /// Сбрасывает все фреймы из пакета.
        /// </summary>
        public void Reset()
        {
            chunks.Clear();
            totalLength = 0;
        }

        /// <summary>
        /// Appends b. When c is true, it returns the concatenation of every chunk since the last
        /// reset and then resets. For example, chunks of 3 and 5 bytes followed by a 2-byte chunk
        /// with c true give a 10-byte array in arrival order. A null b returns null and leaves the
        /// state untouched, even when c is true.
        /// </summary>
        public byte[] AddChunk(byte[] b, bool c)
        {
            if (b == null )
            {
                return null;
            }
            chunks.Add(b);
            totalLength += b.Length;
            if (c)
            {
                byte[] packet = new byte[totalLength];
                int offset = 0;
                for (int i = 0; i < chunks.Count; i++)
                {
                    byte[] chunk = chunks[i];
                    Buffer.BlockCopy(chunk, 0, packet, offset, chunk.Length);
                    offset += chunk.Length;
                }
                Reset();
                return packet;
            }
            // Passing the cap drops everything gathered so far, including b. The next packet then
            // holds only the chunks added after the drop.
            if (totalLength > MaxPacketSize)
            {
                Reset();
            }
            return null;
        }

        /// <summary>
        /// Бросает исключения.
        /// </summary>
        /// <param name="b">The investigated chunk.</param>
        /// <param name="c">Header.</param>
        public static List<byte[]> SplitAtStartMarkers(byte[] b, byte[] c)
        {
            List<byte[]> pieces = new List<byte[]>(4);
            if (b == null || c == null || b.Length < 1 || c.Length < 1)
            {
                return pieces;
            }
            {
                // Bytes before the first marker are dropped. Each piece starts at a marker and
                // ends at the next marker or at the end of b. For example, in a 30-byte buffer
                // with markers at 0 and 10, where 182 follows the marker at 10, the pieces are
                // [0,10) and [10,30).
                int markerStart =
                    ByteArrayExtentions.IndexOf(b, c, 0, b.Length);
                byte[] tail;
                int nextMarkerStart;
                for (; markerStart >= 0; markerStart = nextMarkerStart)
                {
                    if (markerStart + c.Length > b.Length)
                    {
                        break;
                    }

                    // The first test keeps the read inside b, so a marker that ends exactly at the
                    // end of the buffer skips the 182 check. When 182 follows the marker, the rest
                    // of b becomes one final piece, and any later markers are not split off.
                    if (markerStart + c.Length < b.Length && b[markerStart + c.Length] == 182)
                    {
                        tail = new byte[b.Length - markerStart];
                        Buffer.BlockCopy(b, markerStart, tail, 0, tail.Length);
                        pieces.Add(tail);
                        break;
                    }
                    
                    nextMarkerStart = ByteArrayExtentions.IndexOf(b, c, markerStart + c.Length,
                        b.Length - markerStart - c.Length);
                    // A later match always lies past markerStart + c.Length, so nextMarkerStart > 0 means
                    // found. Otherwise the piece runs to the end of b, and the negative nextMarkerStart ends
                    // the loop.
                    if (nextMarkerStart > 0)
                    {
                        byte[] piece = new byte[nextMarkerStart - markerStart];
                        Buffer.BlockCopy(b, markerStart, piece, 0, piece.Length);
                        pieces.Add(piece);
                    }
                    else
                    {
                        byte[] lastPiece = new byte[b.Length - markerStart];
                        Buffer.BlockCopy(b, markerStart, lastPiece, 0, lastPiece.Length);
                        pieces.Add(lastPiece);
                    }
                }
            }
            return pieces;
        }

        /// <summary>
        /// Makes the same marker-to-marker cut as SplitAtStartMarkers but without the 182 stop, and
        /// it drops bytes before the first marker. When the first marker is at offset 0 and no
        /// other marker follows, b itself is added instead of a copy. The caller's array then
        /// shares storage with the result.
        /// </summary>
        public static List<byte[]> SplitFrames(byte[] b, byte[] c)
        {
            List<byte[]> pieces = new List<byte[]>(4);
            if (b == null || c == null || b.Length < 1 || c.Length < 1)
            {
                return pieces;
            }
            {
                int markerStart =
                    ByteArrayExtentions.IndexOf(b, c, 0, b.Length);
                while (markerStart >= 0)
                {
                    if (markerStart + c.Length > b.Length)
                    {
                        break;
                    }
                    
                    int nextMarkerStart = ByteArrayExtentions.IndexOf(b, c, markerStart + c.Length,
                        b.Length - markerStart - c.Length);
                    if (nextMarkerStart > 0)
                    {
                        byte[] piece = new byte[nextMarkerStart - markerStart];
                        Buffer.BlockCopy(b, markerStart, piece, 0, piece.Length);
                        pieces.Add(piece);
                    }
                    else if (markerStart == 0)
                    {
                        pieces.Add(b);
                    }
                    else
                    {
                        byte[] lastPiece = new byte[b.Length - markerStart];
                        Buffer.BlockCopy(b, markerStart, lastPiece, 0, lastPiece.Length);
                        pieces.Add(lastPiece);
                    }
                    // nextMarkerStart is negative when no further marker exists, so this
                    // assignment also ends the loop.
                    markerStart = nextMarkerStart;
                }
            }
            return pieces;
        }

        /// <summary>
        /// Works like SplitFrames, but each copied piece is one byte longer, and the span is
        /// written from index 1, so every piece starts with a zero byte. For example, markers at 4
        /// and 12 give a 9-byte piece whose bytes 1 to 8 are b[4] to b[11]. When the first marker
        /// is at 0 and no other follows, b is added as it is, with no leading byte.
        /// </summary>
        public static List<byte[]> SplitFramesWithOffset(byte[] b, byte[] c)
        {
            List<byte[]> pieces = new List<byte[]>(4);
            if (b == null || c == null || b.Length < 1 || c.Length < 1)
            {
                return pieces;
            }
            {
                int markerStart =
                    ByteArrayExtentions.IndexOf(b, c, 0, b.Length);
                while (markerStart >= 0)
                {
                    if (markerStart + c.Length > b.Length)
                    {
                        break;
                    }
                    int nextMarkerStart = ByteArrayExtentions.IndexOf(b, c, markerStart + c.Length,
                        b.Length - markerStart - c.Length);
                    if (nextMarkerStart > 0)
                    {
                        byte[] piece = new byte[nextMarkerStart - markerStart + 1];
                        Buffer.BlockCopy(b, markerStart, piece, 1, piece.Length - 1);
                        pieces.Add(piece);
                    }
                    else if (markerStart == 0)
                    {
                        pieces.Add(b);
                    }
                    else
                    {
                        byte[] lastPiece = new byte[b.Length - markerStart + 1];
                        Buffer.BlockCopy(b, markerStart, lastPiece, 1, lastPiece.Length - 1);
                        pieces.Add(lastPiece);
                    }
                    markerStart = nextMarkerStart;
                }
            }
            return pieces;
        }
    }
}
