using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Data;
using Xunit;

namespace Backend.Tests
{
    // Devices (issue 24), part dev24l (session 17): MideDor15's PrefixedChunkParser on 003's FrameParserBase (its
    // ChunkParserBase), its StreamParserParameters on ParserParameters (its IChunkSource), made by the parser factory
    // as the plate provider makes it and read from part dev24j's stand-in camera on 127.0.0.1.
    public class Dev24lTests
    {
        private static readonly byte[] Prefix = { 0x00, 0x00, 0x00, 0x9C, 0x00, 0x00, 0x00, 0xB0 }; // the plate provider's

        [Fact]
        public void EventStreamIsCutIntoFixedLengthPacketsAtThePrefix()
        {
            var packet = Prefix.Concat(Enumerable.Range(0, 146).Select(i => (byte)i)).ToArray(); // 154 bytes, prefix counted
            var requests = new List<string>();
            var camera = Dev24jTests.Camera(requests, "application/octet-stream", new byte[] { 1, 2, 3, 4, 5, 6 }.Concat(packet).ToArray(),
                new[] { "GET /events HTTP/1.1" });
            try
            {
                using (var client = new TcpClient("127.0.0.1", ((System.Net.IPEndPoint)camera.LocalEndpoint).Port))
                {
                    var stream = client.GetStream();
                    var request = Encoding.ASCII.GetBytes("GET /events HTTP/1.1\r\n\r\n");
                    stream.Write(request, 0, request.Length);
                    var head = new List<byte>();
                    while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
                        head.Add((byte)stream.ReadByte());

                    var asm = typeof(FrameParserBase).Assembly;
                    var parameters = (ParserParameters)Activator.CreateInstance(asm.GetType("StreamParserParameters", true),
                        new object[] { stream, Prefix, 154 });
                    var parserType = asm.GetType("PrefixedChunkParser", true);
                    var parser = typeof(ParserFactoryImpl).GetMethod("CreateParser").MakeGenericMethod(parserType)
                        .Invoke(new ParserFactoryImpl(), new object[] { parameters });
                    for (int i = 0; i < 3; i++)
                    {
                        var chunk = (ByteDataChunk)parserType.GetMethod("ReadChunk").Invoke(parser, new object[] { CancellationToken.None });
                        Assert.Equal(packet, chunk.Buffer.Skip(chunk.BeginOffset).Take(chunk.Length).ToArray());
                    }
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
