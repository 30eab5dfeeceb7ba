using System;
using System.IO;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Archiving
{
    /// <summary>
    /// A frame as an archive file holds it: its ArchiveFrameHeader followed by the frame's coded data. On reading,
    /// the decoding service builds the frame of the header's type and encoding around the data read.
    /// </summary>
    public class ArchiveFrame
    {
        private readonly FrameDecodingService decoder;

        public ArchiveFrameHeader Header;

        public RawFrameWrapper frame;

        public ArchiveFrame(FrameDecodingService decoder)
        {
            this.decoder = decoder;
        }

        /// <summary>Writes the header (its DataLength set from the frame's data) and the data; returns the bytes written.</summary>
        public int WriteTo(Stream stream)
        {
            IReferencedBytes data = frame.UndecodedRefData;
            Header.DataLength = data == null ? 0 : data.Length;
            byte[] headerBytes = Header.GetBytes();
            stream.Write(headerBytes, 0, headerBytes.Length);
            if (data != null)
                stream.Write(data.Buffer, data.Offset, data.Length);
            return headerBytes.Length + Header.DataLength;
        }

        /// <summary>Reads a header and its data from the stream's position; returns the bytes read, 0 when no whole frame is there.</summary>
        public int ReadFrom(Stream stream)
        {
            byte[] headerBytes = new byte[ArchiveFrameHeader.Size];
            if (ReadFully(stream, headerBytes) != headerBytes.Length)
                return 0;
            ArchiveFrameHeader header = new ArchiveFrameHeader();
            if (!header.TryParse(headerBytes, 0))
                return 0;
            byte[] data = new byte[header.DataLength];
            if (ReadFully(stream, data) != data.Length)
                return 0;

            RawFrameWrapper rawFrame = decoder.CreateRawFrame(header.FrameType, header.EncodingFormat, new ReusableArray<byte>(data));
            rawFrame.Id = header.FrameId;
            rawFrame.TimeStamp = header.Time;
            rawFrame.DependenciesCount = header.DependenciesCount;
            Header = header;
            frame = rawFrame;
            return headerBytes.Length + data.Length;
        }

        static int ReadFully(Stream stream, byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int n = stream.Read(buffer, total, buffer.Length - total);
                if (n <= 0)
                    break;
                total += n;
            }
            return total;
        }
    }
}
