/// <summary>
/// The H.264 unit header bytes the Infinity NS stream check reads (DC.cs `FrameSequenceValidator`), taken as the whole
/// byte: the reference bits the camera sets with the type (SPS/PPS/IDR 3, P-frame 2).
/// </summary>
internal enum NalUnitType : byte
{
    PFrame = 0x41,
    IFrame = 0x65,
    Sps = 0x67,
    Pps = 0x68
}
