/*
 * Strips every occurrence of a byte signature from data pulled through a caller-supplied read
 * function. ReadFiltered fills the buffer, and RemoveSignatures cuts out the matches in place. Any
 * tail too short to test is held in remainder and put at the front of the next call, so a
 * signature split across two reads is still found. SegmentInfo is a separate read-only holder of
 * an array and four values.
 */
using System;
using MacroscopSDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
	public class SegmentInfo
    {
        private byte[] data;
        private int start;
        private int length;
        private int limit;
        private byte kind;

        public SegmentInfo(byte[] data, int start, int length, int limit, byte kind)
        {
            this.data = data;
            this.start = start;
            this.length = length;
            this.limit = limit;
            this.kind = kind;
        }

        public byte[] Data
        {
            get
            {
                return data;
            }
        }

        public int Start
        {
            get
            {
                return start;
            }
        }

        public int Length
        {
            get
            {
                return length;
            }
        }

        public int Limit
        {
            get
            {
                return limit;
            }
        }

        public byte Kind
        {
            get
            {
                return kind;
            }
        }
    }

    public class SignatureFilterReader
    {
        /// <summary>
        /// Number of tail bytes carried over to the next ReadFiltered call; zero means the next
        /// read starts fresh.
        /// </summary>
        private int remainderLength;
        private byte[] remainder;
        private int[] signature;
        public readonly Func<byte[], int, int, int, int> Reader;

        public SignatureFilterReader(int[] signature, Func<byte[], int, int, int, int> reader)
        {
            this.signature = signature;
            Reader = reader;
            // The tail left by a scan is always shorter than the signature, so signature.Length -
            // 1 bytes is enough.
            remainder = new byte[signature.Length - 1];
        }

        private int RemoveSignatures(byte[] buffer, int offset, int count)
        {
            int passed = 0;
            int position = offset;
            // The scan runs while a full signature fits after position. With a 3-byte signature
            // and 10 unmatched bytes, passed stops at 8.
            while (passed + signature.Length <= count)
            {
                Boolean matched = true;
                for (int i = 0; i < signature.Length; i++)
                {
                    // An entry of 0xFFFF is a wildcard that matches any byte.
                    if (signature[i] != 0xFFFF && buffer[position + i] != signature[i])
                    {
                        matched = false;
                        break;
                    }
                }

                if (matched)
                {
                    count = count - signature.Length;
                    // Shifts the following bytes left over the match. Position stays put, so
                    // back-to-back signatures are all removed.
                    Array.Copy(buffer, position + signature.Length, buffer, position, count - (position - offset));
                }
                else
                {
                    position++;
                    passed++;
                }
            }
            // The unchecked tail (2 bytes in the example above) is saved, and only the 8 checked
            // bytes are returned.
            remainderLength = count - passed;
            if (remainderLength != 0)
                Array.Copy(buffer, position, remainder, 0, remainderLength);
            return count - remainderLength;
        }

        public int ReadFiltered(byte[] buffer, int offset, int count)
        {
            if (signature.Length > count)
                throw new Exception("Размер для закачки меньше размера сигнатуры!");

            int read;
            if (remainderLength == 0)
            {
                read = Reader(buffer, offset, count, signature.Length);
                // -1 signals end of data only when no tail is pending.
                if (read == 0)
                    return -1;
                return RemoveSignatures(buffer, offset, read);
            }

            Array.Copy(remainder, 0, buffer, offset, remainderLength);
            int free = count - remainderLength;
            int added = Reader(buffer, offset + remainderLength, free, 1);
            if (added == 0)
            {
                // When no more input comes, the held tail is returned unfiltered as the final
                // bytes.
                int held = remainderLength;
                remainderLength = 0;
                return held;
            }
            return RemoveSignatures(buffer, offset, remainderLength + added);
        }
    }
