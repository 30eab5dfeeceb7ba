/*
 * Joins byte fragments into one array, and cuts byte buffers into pieces that each begin at a
 * marker sequence. AppendFragment stores fragments and a running total. A call flagged as the end
 * copies them in order into one array and clears the state. The static splitters share one scan:
 * find a marker, find the next one after it and copy the span between. They differ in when they
 * stop and in whether a piece gets a pad byte.
 */
using System;
using System.Collections.Generic;

public class FrameAssembler
{
	/// <summary>
	/// 10485760 * 4 is 41,943,040 bytes. The limit is tested only on fragments not flagged as the
	/// end.
	/// </summary>
	private const long m_MaxFullSize = 10485760 * 4; //max buffer=40 Mb
	private long m_FullSize = 0;
	/// <summary>
	/// Holds the callers' arrays themselves, not copies, so their bytes are read only when the end
	/// fragment arrives.
	/// </summary>
	private List<byte[]> m_data = new List<byte[]>();
	public FrameAssembler()
	{
	}
	public void Reset()
	{
		this.m_data.Clear();
		this.m_FullSize = 0;
	}
	public byte[] AppendFragment(byte[] arr_buff, bool end)
	{
		if (arr_buff == null)
			return null;

		this.m_data.Add(arr_buff);
		this.m_FullSize += arr_buff.Length;

		if (end)
		{
			// Fragments of 3, 5 and 2 bytes give a 10-byte array, each copied right after the
			// previous one.
			byte[] arr = new byte[this.m_FullSize];
			int dstOffset = 0;
			for (int i = 0; i < this.m_data.Count; i++)
			{
				byte[] n_data = this.m_data[i];
				Buffer.BlockCopy(n_data, 0, arr, dstOffset, n_data.Length);
				dstOffset += n_data.Length;
			}
			this.Reset();
			return arr;
		}
		else
		{
			// Over the limit, all held fragments, this one too, are dropped and null is returned,
			// so the next fragment starts a new frame.
			if (this.m_FullSize > FrameAssembler.m_MaxFullSize)
			{
				this.Reset();
			}
			return null;
		}
	}

	/// <summary>
	/// Bytes before the first marker are dropped. With marker 00 00 01, the input 00 00 01 41 42 00
	/// 00 01 43 gives the pieces 00 00 01 41 42 and 00 00 01 43. A marker that ends the input stops
	/// the scan without adding a piece.
	/// </summary>
	public static List<byte[]> SplitAtStartCodesTerminated(byte[] srcBytes, byte[] seekBytes)
	{
		List<byte[]> ret = new List<byte[]>(4);
		if ((srcBytes == null) || (seekBytes == null) || (srcBytes.Length < 1) || (seekBytes.Length < 1))
			return ret;

		int indx = ByteSearch.IndexOf2(srcBytes, seekBytes, 0, srcBytes.Length);
		while (indx >= 0)
		{
			if ((indx + seekBytes.Length) >= srcBytes.Length)
				break;

			// Byte value 182 right after the marker makes the rest of the input the last piece,
			// whatever markers it still holds.
			if (srcBytes[indx + seekBytes.Length] == 182) //если необходимый заголовок, то все
			{
				byte[] temp_buff = new byte[srcBytes.Length - indx];
				Buffer.BlockCopy(srcBytes, (int)indx, temp_buff, 0, (int)temp_buff.Length);
				ret.Add(temp_buff);
				break;
			}

			int indx2 = ByteSearch.IndexOf2(srcBytes, seekBytes, indx + seekBytes.Length, srcBytes.Length - indx - seekBytes.Length);
			//присутствует второй заголовок		
			if (indx2 > 0)
			{
				byte[] temp_buff = new byte[indx2 - indx];
				Buffer.BlockCopy(srcBytes, (int)indx, temp_buff, 0, (int)temp_buff.Length);
				ret.Add(temp_buff);
			}
			else //нет второго заголовка
			{
				byte[] temp_buff = new byte[srcBytes.Length - indx];
				Buffer.BlockCopy(srcBytes, (int)indx, temp_buff, 0, (int)temp_buff.Length);
				ret.Add(temp_buff);
			}
			indx = indx2;
		}
		return ret;
	}
	/// <summary>
	/// каждый истартом считает, даже первый
	/// </summary>
	public static List<byte[]> SplitAtStartCodes(byte[] srcBytes, byte[] seekBytes)
	{
		List<byte[]> ret = new List<byte[]>(4);
		if ((srcBytes == null) || (seekBytes == null) || (srcBytes.Length < 1) || (seekBytes.Length < 1))
			return ret;

		// Unlike the terminated variant, a marker that ends the input is still taken, giving a
		// piece that holds only the marker.
		int indx = ByteSearch.IndexOf2(srcBytes, seekBytes, 0, srcBytes.Length);
		while (indx >= 0)
		{
			if ((indx + seekBytes.Length) > srcBytes.Length)
				break;

			int indx2 = ByteSearch.IndexOf2(srcBytes, seekBytes, indx + seekBytes.Length, srcBytes.Length - indx - seekBytes.Length);
			if (indx2 > 0) 	//присутствует второй заголовок		
			{
				byte[] temp_buff = new byte[indx2 - indx];
				Buffer.BlockCopy(srcBytes, (int)indx, temp_buff, 0, (int)temp_buff.Length);
				ret.Add(temp_buff);
			}
			else
			{
				if (indx == 0) //если индекс нулевой, то выходим
				{
					// When the input starts with its only marker, the input array itself is added,
					// not a copy, so changing that piece changes the caller's buffer.
					ret.Add(srcBytes);
					break;
				}
				else
				{
					byte[] temp_buff = new byte[srcBytes.Length - indx];
					Buffer.BlockCopy(srcBytes, (int)indx, temp_buff, 0, (int)temp_buff.Length);
					ret.Add(temp_buff);
				}
			}
			indx = indx2;
		}
		return ret;
	}

	/// <summary>
	/// Same scan as SplitAtStartCodes, but each copied piece starts with one zero byte, because new
	/// arrays are zero-filled and the copy begins at offset 1; a 5-byte span becomes 6 bytes.
	/// </summary>
	public static List<byte[]> SplitAtStartCodesPadded(byte[] srcBytes, byte[] seekBytes)
	{
		List<byte[]> ret = new List<byte[]>(4);
		if ((srcBytes == null) || (seekBytes == null) || (srcBytes.Length < 1) || (seekBytes.Length < 1))
			return ret;

		int indx = ByteSearch.IndexOf2(srcBytes, seekBytes, 0, srcBytes.Length);
		while (indx >= 0)
		{
			if ((indx + seekBytes.Length) > srcBytes.Length)
				break;

			int indx2 = ByteSearch.IndexOf2(srcBytes, seekBytes, indx + seekBytes.Length, srcBytes.Length - indx - seekBytes.Length);
			if (indx2 > 0) 	//присутствует второй заголовок		
			{
				byte[] temp_buff = new byte[indx2 - indx + 1];
				Buffer.BlockCopy(srcBytes, (int)indx, temp_buff, 1, (int)temp_buff.Length - 1);
				ret.Add(temp_buff);
			}
			else
			{
				if (indx == 0) //если индекс нулевой, то выходим
				{
					// This whole-input case gets no pad byte, unlike the copied pieces.
					ret.Add(srcBytes); //изменять не надо
					break;
				}
				else
				{
					byte[] temp_buff = new byte[srcBytes.Length - indx + 1];
					Buffer.BlockCopy(srcBytes, (int)indx, temp_buff, 1, (int)temp_buff.Length - 1);
					ret.Add(temp_buff);
				}
			}
			indx = indx2;
		}
		return ret;
	}
}
