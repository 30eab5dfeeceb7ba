/*
 * A text channel that sends and receives UTF-8 strings directly through a network client, taking
 * buffers from the inherited memory manager. Its open state comes from the client's pending count,
 * not from any connection flag.
 */
using Gardalor;
using System;
using System.Text;

internal partial class NetworkTextChannel : MemoryBackedChannel
{
    public NetworkTextChannel(INetworkClient netClient, IBytesMemoryManager memoryManager)
        : base(memoryManager)
    {
        _netClient = netClient;
    }

    /// <summary>
    /// Zero pending items reads as closed, even if the client could still send.
    /// </summary>
    public override bool IsOpen => _netClient.GetPendingCount() > 0;

    public override string ReceiveMessage()
    {
        ThrowIfDisposed();
        using (IReferencedBytes received = _netClient.ReceiveBytes(_memoryManager))
        {
            // Rechecked after receiving, so a channel disposed meanwhile throws instead of
            // decoding.
            ThrowIfDisposed();
            return Encoding.UTF8.GetString(received.Buffer, received.Offset, received.Length);
        }
    }

    public override void SendMessage(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            throw new ArgumentNullException(nameof(text));
        }
        // Four bytes per char bounds the UTF-8 output; e.g. "ab€" encodes to 5 bytes in a 12-byte
        // buffer.
        using (IReferencedBytes buffer = _memoryManager.CreateReferencedBytes(text.Length * 4))
        {
            int length = Encoding.UTF8.GetBytes(text, 0, text.Length, buffer.Buffer, buffer.Offset);
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(text));
            }
            // Checked after encoding and before sending, so a disposed channel sends nothing.
            ThrowIfDisposed();
            // Only the encoded length is sent, not the whole buffer.
            using (IReferencedBytes payload = buffer.CreateSubReferencedBytes(0, length))
            {
                _netClient.SendBytes(payload);
            }
        }
    }
}
