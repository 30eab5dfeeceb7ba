/*
 * Reads a binary table of fixed 18-byte records into a map from a ushort index to a Guid. Each
 * record holds 16 GUID bytes followed by a 2-byte index. A missing file, a read error or a
 * repeated index makes Dictionary.Add or the reader throw, and the exception is logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.Util;
using LogPackUtil.Logalizer.Common;

namespace LogPackUtil.Logalizer.Parsers
{
    class GuidTableReader
    {
        private const int RecordLength = 18;
        private const int GuidLength = 16;
        public Dictionary<ushort, Guid> GetGuids(string logFileName)
        {
            var guids = new Dictionary<ushort, Guid>();
            try
            {
                using (var fileStream = new FileStream(logFileName, FileMode.Open))
                using (var binaryReader = new BinaryReader(fileStream))
                {
                    // Only whole records are read: a 40-byte file gives 2 records, and its last 4
                    // bytes are ignored.
                    var recordNumber = fileStream.Length / RecordLength;
                    for (var i = 0; i < recordNumber; i++)
                    {
                        var guidBytes = ReadGuid(binaryReader);
                        // BinaryReader reads the index as little-endian.
                        var index = ReadUshort(binaryReader);
                        guids.Add(index, new Guid(guidBytes));
                    }
                }
            }
            catch (Exception e)
            {
                e.LogHandled(Localization.Strings.LogPackUtil.Exceptions.ParsingUshortToGuidError);
                throw;
            }

            return guids;
        }

        private static byte[] ReadGuid(BinaryReader br)
        {
            return br.ReadBytes(GuidLength);
        }

        private static ushort ReadUshort(BinaryReader br)
        {
            return br.ReadUInt16();
        }
    }
}
