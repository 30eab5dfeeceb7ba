namespace Gardalor.Protection
{
    /// <summary>
    /// Layout of a licence file. A cropped file keeps only the 60 useful bytes of each block; the full layout
    /// spreads the blocks 312 bytes apart. The server's files name the two kinds in three ways, so the
    /// other names stand for the same values.
    /// </summary>
    public enum LicFileTypes
    {
        Cropped2 = 1,
        Cropped3 = 2,
        LicFileType1 = Cropped2,
        LAP1 = Cropped2,
        LAPB = Cropped3
    }
}
