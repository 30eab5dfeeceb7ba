/*
 * Reads framed packets from a stream into a buffer, checks each header's marker against a sync
 * marker and hands each payload and its channel to a handler. ParseLoop keeps a window from
 * localBegin to localEnd over the buffer. It reads under the caller's lock, finishes partial
 * packets, moves past handled ones and, when the marker does not match, scans forward for the next
 * marker. Before each refill, leftover bytes are moved to the start of the buffer.
 */
using System;
using System.IO;
using System.Threading;
using Basic.Data;
using Basic.Exceptions;

/// <summary>
/// Error is false, so code that uses this class gets only a compiler warning.
/// </summary>
[Obsolete("Устарело от 20.01.2014", false)]
public class BufferedStreamParser : PacketStreamReader {
	public BufferedStreamParser(Stream stream, Func<ByteDataChunk, PacketHeaderInfo> headerReader, Action<ByteDataChunk, byte> packetHandler,
	                            int blockSize, byte[] syncMarker, object syncRoot, bool offsetIncludesHeader = false)
		: base(stream, headerReader, packetHandler, blockSize, syncMarker) {
		// Reads inside ParseLoop lock this caller-supplied object, so other code that locks the
		// same object does not read the stream at the same time.
		this.syncRoot = syncRoot;
		this.offsetIncludesHeader = offsetIncludesHeader;
	}

	public override void ParseLoop(CancellationToken token) {
		PacketHeaderInfo header = null;
		while (!token.IsCancellationRequested) {
			lock (syncRoot) {
				ReadNext(KoefReadBufferSize);
			}
			if (localDataLen < MinDataLength)
				continue;

			while (localDataLen >= MinDataLength) {
				packet.BeginOffset = localBegin;
				packet.Length = localDataLen;
				header = mHeaderReader(packet);
				if (ByteSearch.Matches(header.Marker, mSyncMarker)) {
					// Дочитываем пакет целиком
					while (localDataLen < header.TotalLength) {
						// Moves the partial packet to the buffer start when less than one read
						// block of space remains after localEnd.
						if (globalDataLen - localEnd < KoefReadBufferSize) {
							Buffer.BlockCopy(mGlobalDataBuffer, localBegin, mGlobalDataBuffer, 0, localDataLen);
							localBegin = 0;
							localEnd = localDataLen;
						}
						lock (syncRoot) {
							ReadNext(KoefReadBufferSize);
						}
					}
					// Example: with localBegin 50, HeaderLength 12 and TotalLength 112, the
					// payload offset is 62 when offsetIncludesHeader is set and 50 otherwise, and
					// the next packet starts at 162.
					int offset = localBegin;
					if (offsetIncludesHeader)
						offset += header.HeaderLength;
					packet.BeginOffset = offset;
					packet.Length = header.PayloadLength;
					mPacketHandler(packet, header.Channel);
					localBegin += header.TotalLength;
					localDataLen = localEnd - localBegin;
				}
				else {
					// Ищем следующий маркер синхронизации
					int markerPos = ByteSearch.IndexOf(mGlobalDataBuffer, mSyncMarker, localBegin, localDataLen);
					if (markerPos != -1) {
						localBegin = markerPos;
						localDataLen = localEnd - localBegin;
					}
					else {
						bool found = false;
						// Keeps the window's last marker-length bytes so that a marker split
						// across reads is still found; with a 4-byte marker, bytes localEnd-4 to
						// localEnd-1 move to 0 through 3.
						Buffer.BlockCopy(mGlobalDataBuffer, localEnd - mSyncMarker.Length, mGlobalDataBuffer, 0, mSyncMarker.Length);
						localBegin = 0;
						localEnd = localDataLen = mSyncMarker.Length;
						while (!found && globalDataLen - localEnd >= KoefReadBufferSize) {
							int bytesRead;
							lock (syncRoot) {
								bytesRead = BaseStream.Read(mGlobalDataBuffer, localEnd, KoefReadBufferSize);
							}
							if (bytesRead == 0)
								break;
							localEnd += bytesRead;
							localDataLen = localEnd - localBegin;
							markerPos = ByteSearch.IndexOf(mGlobalDataBuffer, mSyncMarker, localBegin, localDataLen);
							if (markerPos != -1) {
								localBegin = markerPos;
								localDataLen = localEnd - localBegin;
								found = true;
							}
						}
						// Reached when the buffer fills or the stream ends before another marker
						// appears.
						if (!found)
							throw new ParsingException("Не найден следующий пакет.");
					}
				}
			}

			if (localDataLen != 0)
				Buffer.BlockCopy(mGlobalDataBuffer, localBegin, mGlobalDataBuffer, 0, localDataLen);
			localBegin = 0;
			localEnd = localDataLen;
			FillBuffer(KoefReadBufferSize);
		}
	}

	private readonly object syncRoot;
	private readonly bool offsetIncludesHeader;
}
