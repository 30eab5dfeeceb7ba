/*
 * Builds whole frames from chunks and cuts byte arrays into pieces that start at a marker.
 * AppendChunk keeps chunks in a list with their running length. On the chunk flagged last it
 * copies them in arrival order into one array and clears the state. The static splitters find
 * markers with ByteSearch.IndexOf, and each piece runs from one marker occurrence to the next or
 * to the end of data.
 */
using System;
using System.Collections.Generic;
public class FrameAssembler6
{
	private const long MaxPendingBytes = 41943040; // 40 MB.
	private long pendingLength = 0;
	private List<byte[]> chunks = new List<byte[]>();
	public FrameAssembler6 ()
	{
	}

	public void Reset ()
	{
        chunks.Clear();
        pendingLength = 0;
	}

	public byte[] AppendChunk (byte[] chunk, bool isLast)
	{
		// A null chunk returns null and leaves the collected state untouched.
		if (chunk == null) {
			return null;
		}
		this.chunks.Add (chunk);
		this.pendingLength += (long)chunk.Length;
		if (isLast) {
			byte[] frame = new byte[this.pendingLength];
			int offset = 0;
			for (int i = 0; i < this.chunks.Count; i++) {
				byte[] part = this.chunks [i];
				global::System.Buffer.BlockCopy (part, 0, frame, offset, part.Length);
				offset += part.Length;
			}
			this.Reset ();
			return frame;
		}
		// Only chunks that are not last are checked against the limit. A last chunk completes the
		// frame however large it is, while passing 41943040 bytes before it drops everything, this
		// chunk included.
		if (this.pendingLength > MaxPendingBytes) {
			this.Reset ();
		}
		return null;
	}

	public static List<byte[]> SplitByMarker (byte[] data, byte[] marker)
	{
		List<byte[]> list = new List<byte[]>(4);
		if (data == null || marker == null || data.Length < 1 || marker.Length < 1) {
			return list;
		}
		// Bytes before the first marker go into no piece. With marker {9} and data {1,9,2,9,3},
		// the pieces are {9,2} and {9,3}.
		int position = ByteSearch.IndexOf (data, marker, 0, data.Length);
		while (position >= 0) {
			if (position + marker.Length > data.Length) {
				break;
			}
			// If the byte right after a marker is 182, the rest of data from that marker becomes
			// the final piece.
			if (position + marker.Length < data.Length && data [position + marker.Length] == 182) {
				byte[] tail = new byte[data.Length - position];
				global::System.Buffer.BlockCopy (data, position, tail, 0, tail.Length);
				list.Add (tail);
				break;
			}
			int next = ByteSearch.IndexOf (data, marker, position + marker.Length, data.Length - position - marker.Length);
			// The search starts past position, so a hit is always above 0. A miss makes the rest
			// the last piece and ends the loop through position = next.
			if (next > 0) {
				byte[] segment = new byte[next - position];
				global::System.Buffer.BlockCopy (data, position, segment, 0, segment.Length);
				list.Add (segment);
			} else {
				byte[] rest = new byte[data.Length - position];
				global::System.Buffer.BlockCopy (data, position, rest, 0, rest.Length);
				list.Add (rest);
			}
			position = next;
		}
		return list;
	}

	public static List<byte[]> SplitOnSequence (byte[] data, byte[] marker)
	{
		List<byte[]> list = new List<byte[]>(4);
		if (data == null || marker == null || data.Length < 1 || marker.Length < 1) {
			return list;
		}
		int position = ByteSearch.IndexOf (data, marker, 0, data.Length);
		while (position >= 0) {
			if (position + marker.Length > data.Length) {
				break;
			}
			int next = ByteSearch.IndexOf (data, marker, position + marker.Length, data.Length - position - marker.Length);
			if (next > 0) {
				byte[] segment = new byte[next - position];
				global::System.Buffer.BlockCopy (data, position, segment, 0, segment.Length);
				list.Add (segment);
			} else if (position == 0) {
				list.Add (data);
			} else {
				byte[] rest = new byte[data.Length - position];
				global::System.Buffer.BlockCopy (data, position, rest, 0, rest.Length);
				list.Add (rest);
			}
			position = next;
		}
		return list;
	}

	public static List<byte[]> SplitOnSequenceOffset (byte[] data, byte[] marker)
	{
		List<byte[]> list = new List<byte[]>(4);
		if (data == null || marker == null || data.Length < 1 || marker.Length < 1) {
			return list;
		}
		int position = ByteSearch.IndexOf (data, marker, 0, data.Length);
		while (position >= 0) {
			if (position + marker.Length > data.Length) {
				break;
			}
			int next = ByteSearch.IndexOf (data, marker, position + marker.Length, data.Length - position - marker.Length);
			if (next > 0) {
				// Each piece has one extra leading byte left at 0, with the marker at index 1. The
				// lone-marker-at-0 case still returns data without that byte.
				byte[] segment = new byte[next - position + 1];
				global::System.Buffer.BlockCopy (data, position, segment, 1, segment.Length - 1);
				list.Add (segment);
			} else if (position == 0) {
				list.Add (data);
			} else {
				byte[] rest = new byte[data.Length - position + 1];
				global::System.Buffer.BlockCopy (data, position, rest, 1, rest.Length - 1);
				list.Add (rest);
			}
			position = next;
		}
		return list;
	}
}
