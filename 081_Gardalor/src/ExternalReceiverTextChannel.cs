/*
 * A text channel that reads from a separate receiving channel but writes directly to a network
 * client. Receiving and the open state are passed straight to the injected receiver. Sending
 * encodes the text as UTF-8 into a buffer from the inherited memory manager and hands the client
 * only the encoded bytes.
 */
using Gardalor;
using System;
using System.Text;

internal partial class ExternalReceiverTextChannel : MemoryBackedChannel
{
    public ExternalReceiverTextChannel(INetworkClient netClient, IBytesMemoryManager memoryManager, ITextChannel externalMessageReceiver, string name)
        : base(memoryManager)
    {
        if (netClient == null)
        {
            throw new ArgumentNullException(nameof(netClient));
        }
        if (externalMessageReceiver == null)
        {
            throw new ArgumentNullException(nameof(externalMessageReceiver));
        }
        _netClient = netClient;
        _externalMessageReceiver = externalMessageReceiver;
        _name = name;
    }

    /// <summary>
    /// Reflects only the receiver; the network client plays no part in this flag.
    /// </summary>
    public override bool IsOpen => _externalMessageReceiver.IsOpen;

    public override string ReceiveMessage()
    {
        return _externalMessageReceiver.ReceiveMessage();
    }

    public override void SendMessage(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            throw new ArgumentNullException(nameof(text));
        }
        // Four bytes per UTF-16 char is an upper bound for UTF-8 output, so encoding cannot
        // overrun the buffer; e.g. "héllo" encodes to 6 bytes in a 20-byte buffer.
        using (IReferencedBytes buffer = _memoryManager.CreateReferencedBytes(text.Length * 4))
        {
            int length = Encoding.UTF8.GetBytes(text, 0, text.Length, buffer.Buffer, buffer.Offset);
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(text));
            }
            // Checked after encoding and before sending, so a disposed channel puts nothing on the
            // network.
            ThrowIfDisposed();
            // The slice limits the send to the encoded length, not the whole oversized buffer.
            using (IReferencedBytes payload = buffer.CreateSubReferencedBytes(0, length))
            {
                _netClient.SendBytes(payload);
            }
        }
    }
}
