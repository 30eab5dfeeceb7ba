/*
 * A text channel that receives UTF-8 strings from a network client but passes sends and its open
 * state to an inner channel. Only receiving uses the inherited memory manager, which is handed to
 * the client to allocate the incoming bytes.
 */
using Gardalor;
using System;
using System.Text;

internal partial class RelayTextChannel : MemoryBackedChannel
{
    public RelayTextChannel(INetworkClient netClient, IBytesMemoryManager memoryManager, ITextChannel innerChannel, string name)
        : base(memoryManager)
    {
        if (netClient == null)
        {
            throw new ArgumentNullException(nameof(netClient));
        }
        _netClient = netClient;
        _innerChannel = innerChannel;
        _name = name;
    }

    /// <summary>
    /// Open state ignores the network client the channel reads from.
    /// </summary>
    public override bool IsOpen => _innerChannel.IsOpen;

    public override string ReceiveMessage()
    {
        // Disposal is checked before and after receiving, so a disposed channel does not decode
        // data.
        ThrowIfDisposed();
        using (IReferencedBytes received = _netClient.ReceiveBytes(_memoryManager))
        {
            ThrowIfDisposed();
            return Encoding.UTF8.GetString(received.Buffer, received.Offset, received.Length);
        }
    }

    public override void SendMessage(string text)
    {
        // No disposal check here; the inner channel alone decides how to handle the text.
        _innerChannel.SendMessage(text);
    }
}
