using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CommonTools.DataQueue
{
    /// <summary>A data queue whose items can also be awaited (DequeueAsync), as the web-socket media streams read theirs.</summary>
    public class AsyncDataQueue<T> : DataQueue<T> where T : class
    {
        private const int WaitStepMs = 100;

        public AsyncDataQueue(int maxItemsSize, bool needFullDecode = false, bool isVisualizatorQueue = false)
            : base(maxItemsSize, needFullDecode, isVisualizatorQueue)
        {
        }

        /// <summary>The next item, when one comes; null when the wait is cancelled or the queue disposed.</summary>
        public Task<T> DequeueAsync(CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                while (!cancellationToken.IsCancellationRequested && !IsDisposed)
                {
                    var item = Dequeue(WaitStepMs);
                    if (item != null)
                        return item;
                }
                return null;
            });
        }
    }
}

/// <summary>
/// Reads a stream in blocks into a growing buffer for a reader of framed chunks (MediaFrameReader: headers, then a
/// body of the length they give). The buffer holds _bufferDataLen bytes read; the unread data starts at _dataStart
/// and is _dataLen long.
/// </summary>
internal abstract class BufferedChunkReader
{
    protected static readonly Regex contentLengthMatch = new Regex(@"\d+");
    protected static readonly Regex TimestampMatch = new Regex(@"\d{1,2}\.\d{1,2}\.\d{4} \d{1,2}:\d{2}:\d{2}");

    private readonly Stream _stream;
    protected byte[] _buffer = new byte[0];
    protected int _bufferSize;
    protected int _bufferDataLen;
    protected int _dataStart;
    protected int _dataLen;

    /// <summary>The unread bytes there must be before a chunk's headers are looked for.</summary>
    protected int _sTrStart;

    protected BufferedChunkReader(Stream stream)
    {
        _stream = stream;
    }

    /// <summary>The next chunk's body; null at the end of the stream.</summary>
    public abstract Gardalor.ReusableArray<byte> ReadNextChunk();

    /// <summary>Makes room for a block after the data held; true when the buffer had to grow.</summary>
    protected bool TryReadBuffer(int blockSize)
    {
        if (_bufferSize - _bufferDataLen >= blockSize)
            return false;
        var grown = new byte[_bufferDataLen + blockSize];
        System.Buffer.BlockCopy(_buffer, 0, grown, 0, _bufferDataLen);
        _buffer = grown;
        _bufferSize = grown.Length;
        return true;
    }

    /// <summary>Reads up to a block from the stream after the data held; the bytes read (0 at the end of the stream).</summary>
    protected int ReadResult(int blockSize)
    {
        var read = _stream.Read(_buffer, _bufferDataLen, System.Math.Min(blockSize, _bufferSize - _bufferDataLen));
        _bufferDataLen += read;
        _dataLen = _bufferDataLen - _dataStart;
        return read;
    }
}

namespace Gardalor.Network.WebSockets.Dto
{
    /// <summary>How a stream's video is sent: as the server's pictures for the web (JPEG, the "mobile" stream) or as it came (Raw).</summary>
    public enum StreamFormat
    {
        Jpeg,
        Raw
    }

    /// <summary>The sound formats the server's "mobile" stream gives (its soundformat parameter).</summary>
    public enum SoundStreamFormat
    {
        G711U,
        G711A,
        Pcm,
        Aac
    }
}
