/*
 * Writes big-endian 24-bit and 32-bit integers for the FLV fields.
 */
using System;
using System.IO;

namespace SymeZo.Flv
{
	static class StreamExtensions
	{
		/// <summary>
		/// Writes the low 24 bits most significant first and drops any higher bits, so 0x01ABCDEF
		/// writes AB CD EF.
		/// </summary>
		public static void WriteUInt24(this BinaryWriter binaryWriter, int num)
		{
			var bytes = new byte[3];

			bytes[0] = (byte)((num >> 16) & 0xFF);
			bytes[1] = (byte)((num >> 8) & 0xFF);
			bytes[2] = (byte)(num & 0xFF);

			binaryWriter.Write(bytes, 0, bytes.Length);
		}

        //Byte order in numbers
        //https://en.wikipedia.org/wiki/Endianness
        //FLV is big endian
        //int32MaxValue = 0x7FFF_FFFF
		public static void WriteUInt32(this BinaryWriter binaryWriter, int num)
		{
			// Reversing BitConverter's bytes gives big-endian order only on little-endian
			// machines: 9 becomes 00 00 00 09.
			var bytes = BitConverter.GetBytes(num);
			binaryWriter.WriteBigEndian(bytes);
		}

		static void WriteBigEndian(this BinaryWriter binaryWriter, byte[] bytes)
		{
			if (bytes != null)
			{
			    for (var ind = bytes.Length - 1; ind >= 0; ind--)
			    {
			        binaryWriter.Write(bytes[ind]);
			    }
			}
		}
	}

}
