/*
 * Frames payloads with a fixed prefix that is decoded from Base64 in the constructor.
 * CreateReferenceFromBytes adds the prefix and CreateReferenceFromBuffer removes it. Both copy
 * into new references from the memory manager.
 */
using System;
using Gardalor;

internal class TurnServerClient : IReferencedBytesFactory
{
    #region Fields

    #region Private Fields

    private readonly IBytesMemoryManager _memoryManager;
    private readonly byte[] _header;

    #endregion Private Fields

    #endregion

    #region CTOR

    public TurnServerClient(IBytesMemoryManager memoryManager, string header)
    {
        _memoryManager = memoryManager;
        _header = Convert.FromBase64String(header);
    }

    #endregion

    public IReferencedBytes CreateReferenceFromBytes(byte[] bytes)
    {
        // With a 4-byte header and a 10-byte payload, a 14-byte reference is requested and the
        // payload is copied in at Offset + 4.
        int newLength = _header.Length + bytes.Length;
        IReferencedBytes packageBytes = _memoryManager.CreateReferencedBytes(newLength);
        Buffer.BlockCopy(_header, 0, packageBytes.Buffer, packageBytes.Offset, _header.Length);

        int offset = packageBytes.Offset + _header.Length;
        Buffer.BlockCopy(bytes, 0, packageBytes.Buffer, offset, bytes.Length);
        return packageBytes;
    }

    public IReferencedBytes CreateReferenceFromBuffer(byte[] bytes)
    {
        // Expects the buffer to start with the header and be at least that long; the header bytes
        // are skipped without being checked.
        int newLength = bytes.Length - _header.Length;
        IReferencedBytes packageBytes = _memoryManager.CreateReferencedBytes(newLength);
        Buffer.BlockCopy(bytes, _header.Length, packageBytes.Buffer, packageBytes.Offset, newLength);
        return packageBytes;
    }
}
