/*
 * Converts face indexes to and from bytes through FaceIndex.Serialize and FaceIndex.FromBytes.
 * Compress casts its argument to FaceIndex, so any other IFaceIndex implementation throws
 * InvalidCastException.
 */
using System;
using FaceRecognition.Common;

internal class FaceIndexSerializer : IIndexSerializer
{
    public FaceCompressedIndex Compress(IFaceIndex index)
    {
        if((object)index == null) throw new ArgumentNullException("index");

        FaceIndex tdIndex = (FaceIndex)index;
        byte[] buffer = tdIndex.Serialize();
        return new FaceCompressedIndex(buffer);
    }

    public IFaceIndex Decompress(FaceCompressedIndex faceCompressedIndex)
    {
        if(faceCompressedIndex.Bytes == null) throw new ArgumentNullException("faceCompressedIndex");
        return FaceIndex.FromBytes(faceCompressedIndex.Bytes);
    }
}
