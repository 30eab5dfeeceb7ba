/*
 * Declares ways to create IReferencedBytes from a byte array or buffer.
 */
using Gardalor;

internal interface IReferencedBytesFactory
{
    IReferencedBytes CreateReferenceFromBytes(byte[] bytes);
    IReferencedBytes CreateReferenceFromBuffer(byte[] buffer);
}
