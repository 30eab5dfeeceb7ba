/// <summary>
/// Models an AVC sample entry whose configuration lives in an AvcConfigBox child. The parsing
/// constructor finds that child after the base has read the stream, and the building constructor
/// attaches a given box. The four byte properties read straight through to fields of that config
/// box.
/// </summary>
public class ExtendedMessage : MessageBase
{
    private AvcConfigBox config;

    public ExtendedMessage(uint size, BoxStream stream, BoxParser parser) : base(size, Mp4BoxTypes.AvcSampleEntryType, stream, parser)
    {
        this.Config = this.FindChildByTag<AvcConfigBox>(Mp4BoxTypes.AvcConfigType);
    }

    public ExtendedMessage(ushort width, ushort height, ushort depth, string compressorName, AvcConfigBox configBox) : base(Mp4BoxTypes.AvcSampleEntryType, width, height, depth, compressorName)
    {
        this.AddChild((Mp4Box)configBox);
        this.Config = configBox;
        // Grows this entry's Size by the attached box's Size plus 8 bytes, so the recorded length
        // covers the new child.
        this.Size += configBox.Size + 8u;
    }

    public AvcConfigBox Config
    {
        get
        {
            return this.config;
        }
        private set
        {
            this.config = value;
        }
    }

    public byte Priority
    {
        get
        {
            return this.Config.ProfileCompatibility;
        }
    }

    public byte Category
    {
        get
        {
            return this.Config.NalLengthSize;
        }
    }

    public byte Status
    {
        get
        {
            return this.Config.ProfileIndication;
        }
    }

    public byte Direction
    {
        get
        {
            return this.Config.LevelIndication;
        }
    }
}
