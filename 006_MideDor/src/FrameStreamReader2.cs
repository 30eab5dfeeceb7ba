using System;
using System.IO;
using System.Threading;

/// <summary>
/// Splits a raw stream into packets that begin with a start signature; each packet's header is
/// parsed by the supplied delegate and the frame is handed to the frame callback.
/// </summary>
public class FrameStreamReader2 : BufferedFrameReader
{
	private byte[] _signGKSKFBinStart;

	private Func<byte[], int, int, BorderMatch> _itsHeaderReader;

	private Action<byte[], int, int, byte> _onFrame;
	public FrameStreamReader2(Stream readStream, Func<byte[], int, int, BorderMatch> ihr, Action<byte[], int, int, byte> of, int packetHeaderLength, byte[] signGKSKFBinStart)
		: base(readStream)
	{
		_itsHeaderReader = ihr;
		_onFrame = of;
		HeaderScanThreshold = packetHeaderLength;
		_signGKSKFBinStart = signGKSKFBinStart;
	}

	public virtual void ReadFrames(CancellationToken cancel)
	{
		BorderMatch match = null;
		int read = 0;
		while (!cancel.IsCancellationRequested)
		{
			read = FillBuffer(ReadChunkSize);
			if (read <= 0)
			{
				throw new Exception("Ошибка чтения из сокета 1");
			}
			// Too few bytes to parse a header; read more before scanning.
			if (Available < HeaderScanThreshold)
			{
				continue;
			}
			while (Available >= HeaderScanThreshold)
			{
				match = _itsHeaderReader(FrameBuffer, ReadPosition, Available);
				if (ByteSearch.ArrayEquals(match.Data, _signGKSKFBinStart))
				{
					// Refill until the whole packet is buffered, moving unread bytes to the front
					// first when less than one chunk of free space remains.
					while (Available < match.Position)
					{
						if (BufferSize - FilledLength < ReadChunkSize)
						{
							Buffer.BlockCopy(FrameBuffer, ReadPosition, FrameBuffer, 0, Available);
							ReadPosition = 0;
							FilledLength = Available;
						}
						read = FillBuffer(ReadChunkSize);
						if (read <= 0)
						{
							throw new Exception("Ошибка чтения из сокета 2");
						}
					}
					// Skips to the payload; match.Position is measured from the old ReadPosition,
					// so Available must be recomputed after it.
					ReadPosition += match.Position;
					Available = FilledLength - ReadPosition;
					_onFrame(FrameBuffer, ReadPosition, match.Count, match.Delimiter);
				}
				else
				{
					int found = ByteSearch.IndexOf2(FrameBuffer, _signGKSKFBinStart, ReadPosition, Available);
					if (found != -1)
					{
						ReadPosition = found;
						Available = FilledLength - ReadPosition;
					}
					else
					{
						// Keep only the last signature-length bytes so a signature split across
						// reads is still found by the next search.
						bool nextFound = false;
						Buffer.BlockCopy(FrameBuffer, FilledLength - _signGKSKFBinStart.Length, FrameBuffer, 0, _signGKSKFBinStart.Length);
						ReadPosition = 0;
						FilledLength = Available = _signGKSKFBinStart.Length;
						// Stops when the buffer cannot take another full chunk; if no signature
						// turned up by then, the stream counts as lost.
						while (!nextFound && BufferSize - FilledLength >= ReadChunkSize)
						{
							read = Source.Read(FrameBuffer, FilledLength, ReadChunkSize);
							if (read <= 0)
							{
								break;
							}
							FilledLength += read;
							Available = FilledLength - ReadPosition;
							found = ByteSearch.IndexOf2(FrameBuffer, _signGKSKFBinStart, ReadPosition, Available);
							if (found != -1)
							{
								ReadPosition = found;
								Available = FilledLength - ReadPosition;
								nextFound = true;
							}
						}
						if (!nextFound)
						{
							throw new Exception("Не найден следующий пакет.");
						}
					}
				}
			}
			// Compact leftover bytes to the front so the next FillBuffer always appends after a
			// partial packet.
			if (Available != 0)
			{
				Buffer.BlockCopy(FrameBuffer, ReadPosition, FrameBuffer, 0, Available);
			}
			ReadPosition = 0;
			FilledLength = Available;
			EnsureCapacity(ReadChunkSize);
		}
	}
}
