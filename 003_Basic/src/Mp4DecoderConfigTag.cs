/*
 * Keeps a decoder config descriptor's body as raw bytes: the constructor reads exactly the child
 * length, and Write emits the bytes unchanged.
 */
using Basic.Parsing.ContentLevel.Mp4Parser;

public class Mp4DecoderConfigTag : Descriptor
{
    byte[] _data;

    public Mp4DecoderConfigTag(BoxStream oReadStream, Mp4DescriptorTag eDescriptorTag, uint u32ChildLength, uint u32HeadSize)
        : base(eDescriptorTag, u32ChildLength, u32HeadSize)
    {
        // A child length of zero gives an empty array, so Write then emits nothing.
        Data = new byte[(int)u32ChildLength];
        oReadStream.SafeToMemory(Data, (int)u32ChildLength);
    }

    public override void Write(BoxStream oWriteStream)
    {
        oWriteStream.WriteBytes(Data, Data.Length);
    }

    public byte[] Data
    {
        get
        {
            return _data;
        }
        private set
        {
            _data = value;
        }
    }
}
