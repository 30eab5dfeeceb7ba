/*
 * Reads a variable-length record: a 4-byte big-endian sequence, a type byte, a length byte, then
 * that many ASCII bytes of name.
 */
using System;
using System.Text;

namespace CameraStreaming
{
    public class TextRecord
    {
        public int Sequence;
        public byte Type;
        public byte NameLength;
        public string Name;

        /// <summary>
        /// The record spans 6 + NameLength bytes, so NameLength 5 reads the name from offset+6
        /// through offset+10.
        /// </summary>
        public TextRecord(byte[] buffer, int offset)
        {
            Sequence = (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | (buffer[offset + 3]);
            Type = buffer[offset + 4];
            NameLength = buffer[offset + 5];
            Name = Encoding.ASCII.GetString(buffer, offset + 6, NameLength);
        }
    }
}
