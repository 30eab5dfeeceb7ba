/*
 * Converts face indexes to FaceCompressedIndex and back.
 */
using FaceRecognition.Common;

public interface IIndexSerializer
{
    FaceCompressedIndex Compress(IFaceIndex index);
    IFaceIndex Decompress(FaceCompressedIndex compressedIndex);
}
