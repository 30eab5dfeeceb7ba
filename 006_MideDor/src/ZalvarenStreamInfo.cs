/// <summary>
/// Stream type, version and flags of one stream as read from device settings.
/// </summary>
public class ZalvarenStreamInfo
{
    public MideDor.DevCon.ZalvarenPro.Core.ZalvarenStreamType StreamType;
    public byte Version;
    public byte Flags;
}
