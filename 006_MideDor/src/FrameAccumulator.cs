/*
 * Collects incoming byte arrays until one is flagged as a keyframe, then joins them all into one
 * array, and cuts a whole byte array into pieces that each begin at a signature. Append and Reset
 * share _packets and _bufferedLength, and Append calls Reset both after it emits a frame and when
 * the buffered size passes the cap. The static split methods share no state. They call
 * ByteSearch.IndexOf2 with a start index and a byte count, and treat a negative result as no
 * further match.
 */
using System;

using System.Collections.Generic;
using MideDor.DevCon.Acumen.Basic.RTP;
using MideDor.DevCon.Acumen.Basic.RTP.Core;

public class FrameAccumulator
{
	// Это обработчик пакетов формата H.264 (AVC).	
	private const Int64 MaxBufferedBytes = 0x2800000; //41 мб для кейфрейма
	/// <summary>
	/// Sum of the lengths of every array in _packets. It sizes the output at the keyframe, so it
	/// must change together with _packets, as Reset and Append do.
	/// </summary>
	private Int64 _bufferedLength = 0;
	private List<byte[]> _packets = new List<byte[]>(); //NAL-пакеты, из которых будет состоять кейфрейм

	// Конструктор-----------------------------------------------------------------
	/// <summary>
	/// Конструктор этого класса
	/// </summary>
	public FrameAccumulator()
	{		
	}
	/// <summary>
	/// Очистка кэша NAL-пакетов.
	/// </summary>
	public void Reset()
	{
		_packets.Clear();
		_bufferedLength = 0;
	}
	/// <summary>
	/// Бинарный массив будет пополняться всеми пакетами NAL1-5, пока не будет достигнут кейфрейм, после чего
	/// возвращается полностью весь массив и начинается заполнение следующего.
	/// </summary>
	public byte[] Append(byte[] packetData, bool isKeyframe)
	{
		// A null packet returns null without touching the buffer, the same result as an incomplete
		// frame, so the caller cannot tell the two apart.
		if (packetData == null)
		{
			return null;
		}
		
		// The caller's array reference is stored, not copied, so changes the caller makes to it
		// before the keyframe show up in the joined frame.
		_packets.Add(packetData);
		_bufferedLength += packetData.Length;		
		
		// The keyframe packet itself becomes the last piece. For example, packets of 100 and 200
		// bytes followed by a 300-byte keyframe give a 600-byte frame, with copies at offsets 0,
		// 100 and 300.
		if (isKeyframe)
		{
			byte[] frame = new byte[_bufferedLength];
			int posFrame = 0;

			for (int i = 0; i < _packets.Count; i++)
			{
				byte[] mpacket = _packets[i];
				Buffer.BlockCopy(mpacket, 0, frame, posFrame, mpacket.Length);
				posFrame += mpacket.Length;
			}
			// Clears the buffer after copying so the next call starts a new frame.
			Reset();
 
			return frame;
		}
		else
		{
			// Passing the cap drops everything buffered, including the packet just added, and the
			// method returns null.
			if (_bufferedLength > MaxBufferedBytes)
			{
				Reset();
			}
		}
		 
		return null;
				
	}
	/// <summary>
	/// Берет массив пакетов и разделяет их по сигнатуре кейфрейма, а затем собирает по этой схеме.
	/// </summary>
	public static List<byte[]> SplitAtMarkerBoundary(byte[] fileData, byte[] iFrameSignature)
	{
		// Null or empty input of either kind returns this empty list.
		List<byte[]> frameSepData = new List<byte[]>(4);
		if (fileData == null || iFrameSignature == null || fileData.Length < 1 || iFrameSignature.Length < 1)
		{
			return frameSepData;
		}		

		// Bytes before the first signature are never placed in any piece.
		int cutIndex = ByteSearch.IndexOf2(fileData, iFrameSignature, 0, fileData.Length);
		while (cutIndex >= 0)
		{
			if (cutIndex + iFrameSignature.Length > fileData.Length)
			{
				//fail
				break;
			}

			// When the byte right after a signature is 0xb6, everything from that signature to the
			// end of the array becomes one final piece and no further search is made.
			if (cutIndex + iFrameSignature.Length < fileData.Length && fileData[cutIndex + iFrameSignature.Length] == 0xb6)
			{
				//there are no following frame signature
				//copy the rest data directly
				byte[] buf = new byte[fileData.Length - cutIndex];
				Buffer.BlockCopy(fileData, cutIndex, buf, 0, buf.Length);

				frameSepData.Add(buf);

				break;
			}
			else
			{
				// The next search starts just past the current signature and covers the remaining
				// bytes. With a 4-byte signature at 10 in a 90-byte array, it starts at 14 and
				// covers 76 bytes.
				int nextCutIndex = ByteSearch.IndexOf2(fileData, iFrameSignature, cutIndex + iFrameSignature.Length, fileData.Length - cutIndex - iFrameSignature.Length);
				// With signatures at 10 and 50 in a 90-byte array, the pieces are bytes 10–49 and
				// 50–89, and bytes 0–9 are dropped.
				if (nextCutIndex > 0)
				{
					byte[] buf = new byte[nextCutIndex - cutIndex];
					Buffer.BlockCopy(fileData, cutIndex, buf, 0, buf.Length);

					frameSepData.Add(buf);
				}
				else
				{
					byte[] buf = new byte[fileData.Length - cutIndex];
					Buffer.BlockCopy(fileData, cutIndex, buf, 0, buf.Length);

					frameSepData.Add(buf);
				}
				// When the search finds nothing, the negative index ends the loop after the final
				// piece.
				cutIndex = nextCutIndex;
			}
		}

		return frameSepData;
	}
	
	/// <summary>
	/// Works like the whole-array split without the 0xb6 rule, but searches only the window of
	/// count bytes that starts at startIndex.
	/// </summary>
	public static List<byte[]> SplitByMarker(byte[] fileData, int startIndex, int count, byte[] iFrameSignature)
	{
		List<byte[]> frameSepData = new List<byte[]>(4);
		if (fileData == null || iFrameSignature == null || count < 1 || iFrameSignature.Length < 1)
		{
			return frameSepData;
		}
				

		int cutIndex = ByteSearch.IndexOf2(fileData, iFrameSignature, startIndex, count);
		// Exclusive end of the window. The last piece stops here, not at the end of the array.
		int countCutIndex = startIndex + count;
		while (cutIndex >= 0)
		{
			if (cutIndex + iFrameSignature.Length > countCutIndex)
			{
				//fail
				break;
			}

			// The count shrinks so the search never passes the window end.
			int nextCutIndex = ByteSearch.IndexOf2(fileData, iFrameSignature, cutIndex + iFrameSignature.Length, countCutIndex - cutIndex - iFrameSignature.Length);
			if (nextCutIndex > 0)
			{
				byte[] buf = new byte[nextCutIndex - cutIndex];
				Buffer.BlockCopy(fileData, cutIndex, buf, 0, buf.Length);

				frameSepData.Add(buf);
			}
			else
			{
				byte[] buf = new byte[countCutIndex - cutIndex];
				Buffer.BlockCopy(fileData, cutIndex, buf, 0, buf.Length);

				frameSepData.Add(buf);
			}
			cutIndex = nextCutIndex;
		}

		return frameSepData;
	}
	
	/// <summary>
	/// Splits the whole array at each signature, with no 0xb6 rule.
	/// </summary>
	public static List<byte[]> SplitByMarker(byte[] fileData, byte[] iFrameSignature)
	{
		List<byte[]> frameSepData = new List<byte[]>(4);
		if (fileData == null || iFrameSignature == null || fileData.Length < 1 || iFrameSignature.Length < 1)
		{
			return frameSepData;
		}


		int cutIndex = ByteSearch.IndexOf2(fileData, iFrameSignature, 0, fileData.Length);
		while (cutIndex >= 0)
		{
			if (cutIndex + iFrameSignature.Length > fileData.Length)
			{
				//fail
				break;
			}

			int nextCutIndex = ByteSearch.IndexOf2(fileData, iFrameSignature, cutIndex + iFrameSignature.Length, fileData.Length - cutIndex - iFrameSignature.Length);
			if (nextCutIndex > 0)
			{
				byte[] buf = new byte[nextCutIndex - cutIndex];
				Buffer.BlockCopy(fileData, cutIndex, buf, 0, buf.Length);

				frameSepData.Add(buf);
			}
			else if (cutIndex == 0)
			{
				//Это всего один кейфрейм, поэтому возвращаю fileData
				frameSepData.Add(fileData);
			}
			else
			{
				byte[] buf = new byte[fileData.Length - cutIndex];
				Buffer.BlockCopy(fileData, cutIndex, buf, 0, buf.Length);

				frameSepData.Add(buf);
			}
			cutIndex = nextCutIndex;
		}

		return frameSepData;
	}

	/// <summary>
	/// Splits like the whole-array version, but each piece gets one extra leading byte, which keeps
	/// the zero that new byte arrays start with.
	/// </summary>
	public static List<byte[]> SplitByMarkerWithPrefix(byte[] fileData, byte[] iFrameSignature)
	{
		//Это для кадара MEPG-4, не связано с AVC
		List<byte[]> frameSepData = new List<byte[]>(4);
		if (fileData == null || iFrameSignature == null || fileData.Length < 1 || iFrameSignature.Length < 1)
		{
			return frameSepData;
		}

		int cutIndex = ByteSearch.IndexOf2(fileData, iFrameSignature, 0, fileData.Length);
		while (cutIndex >= 0)
		{
			if (cutIndex + iFrameSignature.Length > fileData.Length)
			{
				break;
			}

			int nextCutIndex = ByteSearch.IndexOf2(fileData, iFrameSignature, cutIndex + iFrameSignature.Length, fileData.Length - cutIndex - iFrameSignature.Length);
			if (nextCutIndex > 0)
			{
				// A 40-byte span becomes a 41-byte buffer. The data is copied from offset 1,
				// leaving buf[0] at zero.
				byte[] buf = new byte[nextCutIndex - cutIndex + 1];
				Buffer.BlockCopy(fileData, cutIndex, buf, 1, buf.Length - 1);

				frameSepData.Add(buf);
			}
			else if (cutIndex == 0)
			{
				//Это всего один кейфрейм, поэтому возвращаю fileData с нулевым байтом впереди
				byte[] buf = new byte[fileData.Length + 1];
				// The single-frame case also gets the leading zero, so unlike the plain split the
				// result is always a copy.
				Buffer.BlockCopy(fileData, 0, buf, 1, fileData.Length);
				frameSepData.Add(buf);
			}
			else
			{
				byte[] buf = new byte[fileData.Length - cutIndex + 1];
				Buffer.BlockCopy(fileData, cutIndex, buf, 1, buf.Length - 1);

				frameSepData.Add(buf);
			}
			cutIndex = nextCutIndex;
		}

		return frameSepData;
	}
}
