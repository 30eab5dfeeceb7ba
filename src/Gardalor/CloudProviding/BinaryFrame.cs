/*
 * Represents a frame as a JSON header plus a raw data payload and converts it to and from a
 * length-prefixed byte layout. The layout is four start-marker bytes of value 3, an Int32 header
 * length, the UTF-8 JSON header, an Int32 data length, and then the data, with integers in
 * BinaryReader/BinaryWriter little-endian order. Parsing throws IOException on a bad marker or on
 * a length larger than the bytes remaining. ToBytes writes the same layout, so its output parses
 * back.
 */
#region

using ArchiveChannel;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

#endregion

namespace Gardalor.CloudProviding
{
    [Serializable]
    public class BinaryFrame : IBinaryFrame
    {
        private const int StartMarkerSize = 4;
        /// <summary>
        /// StartMarker and StartMarkerSize drive the static check and must stay in step with
        /// _binaryFrameStartMarker, which parsing and ToBytes use.
        /// </summary>
        private const byte StartMarker = 3;
        private readonly byte[] _binaryFrameStartMarker = new byte[] {3, 3, 3, 3};

        public BinaryFrame(BinaryFrameHeader binaryFrameHeader, byte[] binaryFrameData)
        {
            BinaryFrameHeader = binaryFrameHeader;
            BinaryFrameData = binaryFrameData;
        }

        public BinaryFrameHeader BinaryFrameHeader { get; }

        public byte[] BinaryFrameData { get; }

        public BinaryFrame(byte[] bytes)
        {
            using (var memstream = new MemoryStream(bytes, 0, bytes.Length))
            {
                memstream.Position = 0;
                using (var br = new BinaryReader(memstream))
                {
                    byte[] sourceBinaryFrameStartMarker = br.ReadBytes(_binaryFrameStartMarker.Length);

                    if (sourceBinaryFrameStartMarker.Length != _binaryFrameStartMarker.Length)
                    {
                        throw new IOException("BinaryFrame->Incorrect start marker");
                    }

                    for (int i = 0; i < _binaryFrameStartMarker.Length; i++)
                    {
                        if (_binaryFrameStartMarker[i] != sourceBinaryFrameStartMarker[i])
                        {
                            throw new IOException("BinaryFrame->Incorrect start marker");
                        }
                    }

                    // A buffer ending before this Int32 makes ReadInt32 throw
                    // EndOfStreamException, which is an IOException.
                    int lengthOfBinaryFrameHeader = br.ReadInt32();

                    // Checked against the bytes left so ReadBytes can never return short; a header
                    // length of 50 with 20 bytes remaining throws.
                    if (lengthOfBinaryFrameHeader < 0 ||
                        lengthOfBinaryFrameHeader > memstream.Length - memstream.Position)
                    {
                        throw new IOException("BinaryFrame->Incorrect header length");
                    }

                    byte[] binaryFrameHeaderBuffer = br.ReadBytes(lengthOfBinaryFrameHeader);

                    string binaryFrameHeaderJsonString = Encoding.UTF8.GetString(binaryFrameHeaderBuffer);

                    // The result is stored as is; CloudFrameReceiver treats a null header as an
                    // unusable frame.
                    BinaryFrameHeader = JsonHelper.Deserialize<BinaryFrameHeader>(binaryFrameHeaderJsonString);

                    int lengthOfBinaryFrameData = br.ReadInt32();

                    if (lengthOfBinaryFrameData < 0 ||
                        lengthOfBinaryFrameData > memstream.Length - memstream.Position)
                    {
                        throw new IOException("BinaryFrame->Incorrect data length");
                    }

                    // Any bytes after the data block are ignored.
                    BinaryFrameData = br.ReadBytes(lengthOfBinaryFrameData);
                }
            }
        }

        public static bool IsCorrectStartMarker(byte[] bytes)
        {
            // Only the first four bytes are examined, so an array that passes here may still fail
            // in the constructor.
            if (bytes.Length < StartMarkerSize)
            {
                return false;
            }

            for (int i = 0; i < StartMarkerSize; i++)
            {
                if (StartMarker != bytes[i])
                {
                    return false;
                }
            }

            return true;
        }

        public byte[] ToBytes()
        {
            using (var memStream = new MemoryStream())
            using (var bw = new BinaryWriter(memStream))
            {
                string jsonString = JsonHelper.Serialize(BinaryFrameHeader);

                byte[] binaryFrameHeaderBuffer = Encoding.UTF8.GetBytes(jsonString);

                bw.Write(_binaryFrameStartMarker, 0, _binaryFrameStartMarker.Length);

                bw.Write(binaryFrameHeaderBuffer.Length);
                bw.Write(binaryFrameHeaderBuffer, 0, binaryFrameHeaderBuffer.Length);

                // BinaryFrameData must be non-null here, since its Length is written.
                bw.Write(BinaryFrameData.Length);
                bw.Write(BinaryFrameData, 0, BinaryFrameData.Length);

                return memStream.ToArray();
            }
        }
    }
}
