using Gardalor;

/// <summary>
/// The bytes of a peer link's messages XORed with the link's salt (cyclically), in a stretch of the memory manager:
/// the same operation makes a message to send and reads a received one.
/// </summary>
internal class XorEncrypt : IReferencedBytesFactory
{
    private readonly IBytesMemoryManager _memoryManager;
    private readonly byte[] _salt;

    public XorEncrypt(IBytesMemoryManager memoryManager, byte[] salt)
    {
        _memoryManager = memoryManager;
        _salt = salt == null || salt.Length == 0 ? new byte[] { 0 } : salt;
    }

    public IReferencedBytes CreateReferenceFromBytes(byte[] bytes)
    {
        return Xor(bytes);
    }

    public IReferencedBytes CreateReferenceFromBuffer(byte[] buffer)
    {
        return Xor(buffer);
    }

    private IReferencedBytes Xor(byte[] source)
    {
        IReferencedBytes bytes = _memoryManager.CreateReferencedBytes(source.Length);
        for (int i = 0; i < source.Length; i++)
            bytes[i] = (byte)(source[i] ^ _salt[i % _salt.Length]);
        return bytes;
    }
}
