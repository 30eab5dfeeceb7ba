/*
 * Reads chunks from a stream through buffer state inherited from ChunkStreamBase. Each ReadChunk
 * call loops: FillBuff tries to locate a chunk in the buffered bytes, and ReadStreamExtends
 * appends up to 102400 more bytes when it cannot. When streamLength minus contentLength falls
 * below that size, the unread bytes are first shifted to the buffer start. The inherited chunk
 * field is returned after its BeginOffset and Length are set.
 */
using System;
using System.IO;
using Basic.Data;

public class ChunkStreamReader : ChunkStreamBase
{
	public ChunkStreamReader(Stream stream)
		: base(stream)
	{
	}

	public ByteDataChunk ReadChunk()
	{
		// Emitting also needs lastGetBufferResult, which the previous call left false, so FillBuff
		// must succeed again before anything is returned.
		this.remains = -1;
		this.currentHeader = string.Empty;
		while (true)
		{
			if (this.chunkOffset >= this.remains && this.lastGetBufferResult)
			{
				// The first 8 bytes of each chunk are skipped. With remains 108 and bufferOffset
				// 0, the payload starts at 8 and is 100 bytes long.
				this.chunk.BeginOffset = this.bufferOffset + 8;
				this.chunk.Length = this.remains - 8;
				this.bufferOffset += this.remains;
				// After moving past the chunk, chunkOffset holds the count of buffered bytes not
				// yet consumed, and the next call starts from it.
				this.chunkOffset = this.contentLength - this.bufferOffset;
				this.lastGetBufferResult = false;
				break;
			}
			if (this.chunkOffset > this.minChunkOffset && !this.lastGetBufferResult)
			{
				this.lastGetBufferResult = this.FillBuff();
			}
			if (this.lastGetBufferResult && this.chunkOffset >= this.remains)
			{
				continue;
			}
			if (this.streamLength - this.contentLength < 102400)
			{
				// Bytes are moved only when some are unread and they do not already start at 0. If
				// the move would run past the buffer length, it throws instead.
				if (this.chunkOffset != 0 && this.bufferOffset != 0)
				{
					if (this.chunkOffset + this.bufferOffset <= this.buffer.Length)
					{
						Buffer.BlockCopy(this.buffer, this.bufferOffset, this.buffer, 0, this.chunkOffset);
					}
					else
					{
						throw new Exception(string.Concat(new string[]
						{
							"Ошибка: ",
							this.chunkOffset.ToString(),
							" + ",
							this.bufferOffset.ToString(),
							" > ",
							this.buffer.Length.ToString()
						}));
					}
				}
				this.bufferOffset = 0;
				this.contentLength = this.chunkOffset;
			}
			base.ReadStreamExtends(102400);
		}
		return this.chunk;
	}
}
