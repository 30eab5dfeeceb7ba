/*
 * Keeps a camera session alive while splitting its data stream among per-channel parsers. The
 * constructor wires a ChunkReader4 to the data stream, with ParseHeader to frame each chunk and
 * OnChunk to route it. Start launches a worker thread that runs a fixed handshake on the control
 * stream and then sends a fixed request every five seconds. It also starts the reader, which runs
 * on the token passed to Start. Stop sets a flag and stops only the keep-alive thread. The two
 * streams are used concurrently, one by the reader and one by the worker.
 */
namespace PlugIn {
    using System;
    using System.Threading;
    using System.IO;
    using System.Collections.Generic;
    using Gardalor.Previewing;
    using Gardalor;
    using System.Security.Cryptography;
    using Basic.Data;

    public class KeepAliveSession {
        private List<StreamChannel> channels;
        private ChunkReader4 chunkReader;
        /// <summary>
        /// Volatile so that the write made in Stop on another thread is seen by the keep-alive
        /// loop.
        /// </summary>
        protected volatile Boolean stopRequested;
        private Stream controlStream;
        private WorkerThread keepAliveThread;
        private Int32 timeOffset;

        /// <summary>
        /// stream feeds the chunk reader, and Harbitrstream becomes the control stream used by the
        /// handshake and keep-alive writes. spyParsers is kept as the routing list for OnChunk.
        /// </summary>
        public KeepAliveSession(Stream stream, Stream Harbitrstream, List<StreamChannel> spyParsers, Int32 timeOffs, Byte[] channelMask) {
            chunkReader = new ChunkReader4(stream, ParseHeader, OnChunk, PacketHeader11.HeaderSize, PacketHeader11.ExpectedSignature);

            channels = spyParsers;
            controlStream = Harbitrstream;
        }

        public void Start(CancellationToken cancellationToken) {
            // Clearing the flag lets a session that was stopped be started again.
            stopRequested = false;
            keepAliveThread = WorkerThread.Start(new ListenHandler(RunKeepAlive));
            chunkReader.Start(cancellationToken);
        }

        public void Stop() {
            // Failures while stopping are logged and not rethrown, so callers can always call
            // Stop.
            try {
                stopRequested = true;
                keepAliveThread.Stop();
            } catch (Exception ex) {
                Logger.LogError2(ex, "Ошибка при остановке ean750-парсера");
            }
        }

        /// <summary>
        /// Decodes the header at the chunk's start and hands ChunkReader4 what it needs to frame
        /// the chunk: marker, header and length-field sizes, data type, total length and channel.
        /// </summary>
        private ParsedChunk ParseHeader(ByteDataChunk chunk) {
            FrameHeader9 h = new FrameHeader9(chunk.Buffer, chunk.BeginOffset, FrameHeader9.HeaderSize);
            return new ParsedChunk(h.Marker, FrameHeader9.HeaderSize, FrameHeader9.LengthFieldSize, h.DataType, h.TotalLength, h.Channel);
        }

        private void OnChunk(ByteDataChunk readOnlyFixedChunk, Byte channel) {
            foreach (StreamChannel p in channels) {
                // Every parser whose Channel matches gets the chunk, so several may share a
                // channel number, and unmatched chunks are dropped. The start is moved back by the
                // chunk length plus the length field: with BeginOffset 100, Length 40 and
                // LengthFieldSize 4, the forwarded chunk starts at 56 and keeps length 40.
                if (p.Channel == channel)
                    p.OnData(new ByteDataChunk(readOnlyFixedChunk.Buffer, readOnlyFixedChunk.BeginOffset - readOnlyFixedChunk.Length - FrameHeader9.LengthFieldSize, readOnlyFixedChunk.Length));
            }
        }

        /// <summary>
        /// Any exception, such as a failed handshake or a closed stream, is logged and ends the
        /// thread, so keep-alives stop silently.
        /// </summary>
        protected void RunKeepAlive(ThreadContext state) {
            try {
                // The fixed 28-byte request is resent unchanged on every cycle.
                Byte[] moduleREQ = new Byte[]{0, 0, 11, 2, 9, 208, 198, 19, 21, 19, 16, 36, 65, 209, 33, 74, 213, 24, 51, 45, 48, 48, 48, 49, 0, 0, 0, 0};
                Byte[] buffer = new Byte[1024];
                Int32 readCount = 0;
                Handshake();

                CancellationToken cancellationToken = state.Token;
                while (!stopRequested && !cancellationToken.IsCancellationRequested) {
                    // The flag and token are checked only before each sleep. Stopping can
                    // therefore lag by up to five seconds plus the time spent blocked in the reads
                    // below.
                    WorkerThread.SleepSafely(5000);
                    controlStream.Write(moduleREQ, 0, moduleREQ.Length);
                    // Each request is followed by reads of up to 28 and then up to 704 bytes. The
                    // contents are not inspected, and Read may return fewer bytes than asked.
                    readCount = controlStream.Read(buffer, 0, 28);
                    readCount = controlStream.Read(buffer, 0, 704);
                }
            } catch (Exception ex) {
                Logger.LogError2(ex, "Ошибка при отправке Keep-Alive сообщений");
            }
        }

        /// <summary>
        /// Sends three fixed requests in sequence, each written only after the reads for the
        /// previous reply return, because the reads block. The third request is followed by a
        /// single zero byte before the final two reads.
        /// </summary>
        private void Handshake() {
            Byte[] moduleSYNREQ = new Byte[] { 0, 0, 24, 8, 1, 103, 126, 217, 133, 24, 234, 5, 35, 237, 121, 1, 72, 158, 5, 235, 48, 48, 48, 49, 0, 0, 0, 0 };
            Byte[] getVideoRegionTableREQ = new Byte[] { 0, 0, 31, 8, 162, 205, 192, 183, 119, 81, 58, 175, 221, 39, 199, 226, 184, 220, 162, 73, 48, 48, 48, 49, 0, 0, 0, 0 };
            Byte[] updateVideoRegionTableREQ = new Byte[] { 1, 0, 2, 3, 27, 135, 144, 125, 162, 17, 93, 83, 163, 37, 2, 114, 63, 219, 43, 4, 48, 48, 48, 49, 0, 0, 0, 0 };
            Byte[] ackREQ = new byte[1];
            Byte[] buffer = new Byte[1024];
            Int32 readCount = 0;

            controlStream.Write(moduleSYNREQ, 0, moduleSYNREQ.Length);
            readCount = controlStream.Read(buffer, 0, 28);
            readCount = controlStream.Read(buffer, 0, 4);
            controlStream.Write(getVideoRegionTableREQ, 0, getVideoRegionTableREQ.Length);
            readCount = controlStream.Read(buffer, 0, 28);
            readCount = controlStream.Read(buffer, 0, 1);
            controlStream.Write(updateVideoRegionTableREQ, 0, updateVideoRegionTableREQ.Length);
            controlStream.Write(ackREQ, 0, ackREQ.Length);
            readCount = controlStream.Read(buffer, 0, 28);
            readCount = controlStream.Read(buffer, 0, 46);
        }
    }
}
