using System;
using System.IO;
using System.Runtime.InteropServices;
using QuabeTec.DecodingServer.Common.Serializing;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using Xunit;

namespace Backend.Tests
{
    public class DecodingTests
    {
        private static readonly int HeaderSize = Marshal.SizeOf<CommandHeader>();

        private static byte[] Write(CommandHeader header, int writtenSize, int bufferSize)
        {
            var bytes = new byte[bufferSize];
            var ptr = Marshal.AllocHGlobal(HeaderSize);
            try
            {
                Marshal.StructureToPtr(header, ptr, false);
                Marshal.Copy(ptr, bytes, 0, Math.Min(writtenSize, HeaderSize));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            BitConverter.GetBytes(writtenSize).CopyTo(bytes, 0);
            return bytes;
        }

        private static CommandHeader Read(byte[] bytes, out int consumed)
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                var start = handle.AddrOfPinnedObject();
                var ptr = start;
                var left = bytes.Length;
                var header = new BackwardCompatibilityStructureDeserializer<CommandHeader>().Deserialize(ref ptr, ref left);
                consumed = (int)(ptr.ToInt64() - start.ToInt64());
                Assert.Equal(bytes.Length - consumed, left);
                return header;
            }
            finally
            {
                handle.Free();
            }
        }

        // A client's command header crosses the shared memory as it was written, by a client of this version or of
        // an older or newer one.
        [Fact]
        public void CommandHeaderIsReadFromAnyVersionOfTheClient()
        {
            var clientId = Guid.NewGuid();
            var requestId = Guid.NewGuid();
            var header = new CommandHeader(clientId, requestId, CommandType.KeepAlive);

            var same = Read(Write(header, HeaderSize, HeaderSize + 8), out var consumed);
            Assert.Equal(HeaderSize, consumed);
            Assert.Equal(clientId, same.ClientId);
            Assert.Equal(requestId, same.RequestId);
            Assert.Equal(CommandType.KeepAlive, same.Command);

            // An older client wrote no command field: it reads as the first command, and the reader moves on by
            // what was written.
            var older = Read(Write(header, HeaderSize - 4, HeaderSize + 8), out consumed);
            Assert.Equal(HeaderSize - 4, consumed);
            Assert.Equal(requestId, older.RequestId);
            Assert.Equal(CommandType.Attach, older.Command);
            Assert.Equal(HeaderSize, older.SerializableHeaderSize);

            // A newer client's longer header is read as far as this version knows it and skipped whole.
            var newer = Read(Write(header, HeaderSize + 6, HeaderSize + 8), out consumed);
            Assert.Equal(HeaderSize + 6, consumed);
            Assert.Equal(CommandType.KeepAlive, newer.Command);
        }

        [Fact]
        public void DamagedOrCutHeaderIsRefused()
        {
            var header = new CommandHeader(Guid.NewGuid(), Guid.NewGuid(), CommandType.Remove);
            Assert.Throws<InvalidDataException>(() => Read(Write(header, 0, HeaderSize), out _));
            Assert.Throws<InvalidDataException>(() => Read(Write(header, HeaderSize + 1, HeaderSize), out _));
            Assert.Throws<InvalidDataException>(() => Read(new byte[3], out _));
        }
    }
}
