/*
 * Parses a byte stream of Zalvaren packets into the inherited buffer. Each packet is recognised by
 * its leading signature (video, audio or control), and its size is taken from the header. Once the
 * whole packet is buffered, its payload goes to the matching handler. Bytes matching no signature
 * cause a resync on the next video signature. `ReceiveLoop` also starts a worker that writes a
 * fixed keep-alive message to the network stream every 4 seconds. That worker runs until `Pause`
 * or cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Basic.Data;
using Basic.Parsing.TransportLevel;

public class ZalvarenPacketReader : IChunkReaderInit
{
	public const int ReadTimeout = 5000;

	private NetworkStream networkStream;

	private ReaderContext context;

	private List<PendingPacket> pendingPackets;

	private ThreadHelper keepAliveWorker;

	private volatile bool paused;

	private Action<ByteDataChunk, byte> videoHandler;

	private Action<ByteDataChunk, byte> audioHandler;

	private Action<ByteDataChunk> metadataHandler;

	public override ParserType ParserKind
	{
		get
		{
			return ParserType.Zalvaren;
		}
	}

	public ZalvarenPacketReader(Stream s, NetworkStream ns, Action<ByteDataChunk, byte> videoHandler, Action<ByteDataChunk, byte> audioHandler, Action<ByteDataChunk> metadataHandler, ReaderContext context)
	{
		stream = s;
		networkStream = ns;
		this.context = context;
		this.audioHandler = audioHandler;
		this.videoHandler = videoHandler;
		this.metadataHandler = metadataHandler;
	}

	/// <summary>
	/// Must be called after `ReceiveLoop` has started, because `keepAliveWorker` is only created
	/// there. Setting `paused` also makes the keep-alive loop exit after its current wait.
	/// </summary>
	public void Pause()
	{
		paused = true;
		keepAliveWorker.Stop();
	}

	public void ReceiveLoop(CancellationToken token)
	{
		paused = false;
		keepAliveWorker = ThreadHelper.Start(new WorkerCallback(SendKeepAlive));
		ChunkBase chunk = null;
		bool headerParsed = false;
		int packetSize = 0;
		int bytesRead = 0;
		bool isVideo = false;
		bool isAudio = false;
		bool isControl = false;
		byte[] signature = new byte[VideoChunk.VideoFourCcBytes.Length];
		// Cancellation is only checked after a read returns data, and the loop ends when `Read`
		// returns 0.
		while ((bytesRead = stream.Read(buffer, bufferLength, 102400)) > 0 && !token.IsCancellationRequested)
		{
			bufferLength += bytesRead;
			bytesAvailable = bufferLength - readPosition;
			// 48 bytes is the video header size, the largest header, so parsing waits until at
			// least that much is unread.
			if (bytesAvailable < 48)
			{
				continue;
			}
			while (bytesAvailable >= 48)
			{
				Buffer.BlockCopy(buffer, readPosition, signature, 0, signature.Length);
				isVideo = ByteSearch.RangeEquals(signature, VideoChunk.VideoFourCcBytes);
				isAudio = ByteSearch.RangeEquals(signature, AudioChunk.AudioFourCcBytes);
				isControl = ByteSearch.RangeEquals(signature, ControlChunk.ControlFourCcBytes);
				// A packet takes two passes of the inner loop. The first pass computes
				// `packetSize` and sets `headerParsed`, and the second, seeing the same signature
				// again, waits for the full packet and dispatches it.
				if (isVideo || isAudio || isControl)
				{
					if (headerParsed)
					{
						while (bytesAvailable < packetSize)
						{
							// When `streamOffset` minus `bufferLength` drops below 102400, unread
							// bytes are moved to the buffer start before reading more.
							if (streamOffset - bufferLength < 102400)
							{
								Buffer.BlockCopy(buffer, readPosition, buffer, 0, bytesAvailable);
								readPosition = 0;
								bufferLength = bytesAvailable;
							}
							base.ReadMoreData(102400);
						}
						if (isVideo)
						{
							chunk = new VideoChunk(buffer, readPosition, packetSize);
							// The `Timestamp` field must equal the signature value, or the packet
							// is rejected with an exception.
							if (chunk.Timestamp != VideoChunk.VideoFourCcValue)
							{
								throw new Exception("Сигнатура ZalvarenVideoPacket не совпадаетс образцом!");
							}
							// Video payloads always pass codec id 0, while audio passes the codec
							// id from its own header.
							videoHandler(chunk.Payload, 0);
						}
						else if (isAudio)
						{
							chunk = new AudioChunk(buffer, readPosition, packetSize);
							if (chunk.Timestamp != AudioChunk.AudioFourCcValue)
							{
								throw new Exception("Сигнатура ZalvarenAudioPacket не совпадаетс образцом!");
							}
							audioHandler(chunk.Payload, (chunk as AudioChunk).CodecId);
						}
						else
						{
							chunk = new ControlChunk(buffer, readPosition);
							if (chunk.Timestamp != ControlChunk.ControlFourCcValue)
							{
								throw new Exception("Сигнатура ZalvarenMotionPacket не совпадаетс образцом!");
							}
							metadataHandler(chunk.Payload);
						}
						readPosition += packetSize;
						bytesAvailable = bufferLength - readPosition;
						headerParsed = false;
					}
					else
					{
						int headerSize = 0;
						if (!isControl)
						{
							if (isVideo)
							{
								headerSize = 48;
							}
							else if (isAudio)
							{
								headerSize = 36;
							}
							// Payload size is a little-endian 32-bit value at header offset 8. A
							// video payload of 1000 gives `packetSize` 1048, and an audio one
							// gives 1036. The range check rejects negative sizes and sums that
							// would overflow `int`.
							int payloadSize = buffer[readPosition + 8] | (buffer[readPosition + 9] << 8) | (buffer[readPosition + 10] << 16) | (buffer[readPosition + 11] << 24);
							if (payloadSize < 0 || payloadSize > int.MaxValue - headerSize)
							{
								throw new Exception("Некорректный размер пакета Zalvaren.");
							}
							packetSize = payloadSize + headerSize;
						}
						else
						{
							// Control packets have a fixed size of 40 and no length field.
							packetSize = 40;
						}
						headerParsed = true;
					}
				}
				else
				{
					// Resync looks only for the video signature, so audio or control packets
					// before the next video packet are skipped.
					int nextIndex = ByteSearch.IndexOf2(buffer, VideoChunk.VideoFourCcBytes, readPosition, bytesAvailable);
					if (nextIndex != -1)
					{
						readPosition = nextIndex;
						bytesAvailable = bufferLength - readPosition;
					}
					else
					{
						bool found = false;
						// The last signature-length bytes are kept, so a signature split across
						// two reads can still be found.
						Buffer.BlockCopy(buffer, bufferLength - VideoChunk.VideoFourCcBytes.Length, buffer, 0, VideoChunk.VideoFourCcBytes.Length);
						readPosition = 0;
						bufferLength = (bytesAvailable = VideoChunk.VideoFourCcBytes.Length);
						while (!found && streamOffset - bufferLength >= 102400)
						{
							bytesRead = stream.Read(buffer, bufferLength, 102400);
							if (bytesRead <= 0)
							{
								break;
							}
							bufferLength += bytesRead;
							bytesAvailable = bufferLength - readPosition;
							nextIndex = ByteSearch.IndexOf2(buffer, VideoChunk.VideoFourCcBytes, readPosition, bytesAvailable);
							if (nextIndex != -1)
							{
								readPosition = nextIndex;
								bytesAvailable = bufferLength - readPosition;
								found = true;
							}
						}
						if (!found)
						{
							// Reaching end of stream, or the room condition failing, without
							// finding a signature ends the loop with an exception.
							throw new Exception("Не найден следующий пакет.");
						}
					}
				}
			}
			// Leftover partial-packet bytes move to the buffer start so the next read appends
			// after them.
			if (bytesAvailable != 0)
			{
				Buffer.BlockCopy(buffer, readPosition, buffer, 0, bytesAvailable);
			}
			readPosition = 0;
			bufferLength = bytesAvailable;
			base.EnsureCapacity(102400);
		}
	}

	private void SendKeepAlive(WorkerContext workerContext)
	{
		try
		{
			byte[] keepAlive = new byte[20]
			{
				67,
				84,
				82,
				76,
				20,
				0,
				0,
				0,
				0,
				0,
				0,
				0,
				1,
				0,
				0,
				0,
				65,
				67,
				75,
				95
			};
			CancellationToken token = workerContext.Token;
			while (!token.IsCancellationRequested && !paused)
			{
				// The wait comes before each write, so the first keep-alive goes out 4 seconds
				// after start. Any exception, such as a closed socket, ends the worker silently.
				ThreadHelper.Wait(4000);
				networkStream.Write(keepAlive, 0, keepAlive.Length);
			}
		}
		catch (Exception)
		{
		}
	}
}
