/*
 * Puts each block of bytes the base stream writes into one reused ByteDataChunk and passes it to
 * the ChunkReceived delegate, so a handler sees valid data only during its call.
 */
using System;
using Gardalor;
using Basic.Data;

public class ChunkReceiver :
    ByteStreamBase
{
    #region Событие.

    public Action<ByteDataChunk>
        ChunkReceived;

    #endregion

    #region Поля.

    /// <summary>
    /// Every Write reuses this instance, so a handler that keeps the data must copy it.
    /// </summary>
    private readonly ByteDataChunk
        chunk =
            new ByteDataChunk();

    #endregion

    #region Конструктор.

    public ChunkReceiver(
        IBytesMemoryManager memoryManager)
        : base(memoryManager)
    {
    }

    #endregion

    #region Nice Protected methods

    protected override void Write(
        byte[] buffer, int offset, int length)
    {
        chunk.Buffer = buffer;
        chunk.BeginOffset = offset;
        chunk.Length = length;

        if (ChunkReceived != null)
        {
            ChunkReceived(
                this.chunk);
        }
    }
}
#endregion
