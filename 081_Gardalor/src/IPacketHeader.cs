/// <summary>
/// Header contract that reads a size, and reads flags given a frame header.
/// </summary>
internal interface IPacketHeader
{
    uint ReadSize();
    ushort ReadFlags(IFrameHeader header);
}
