/// <remarks/>
[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=1)]
internal struct PackedHeader2 {
    
    /// <summary>
    /// Pack=1 leaves no padding, so the struct takes 20 bytes, with Sequence at offset 0.
    /// </summary>
    public int Sequence;
    
    public int Length;
    
    public int Reserved;
    
    public ushort Major;
    
    public ushort Minor;
    
    /// <summary>
    /// Sits at offset 16, directly after the two 2-byte ushorts.
    /// </summary>
    public int Flags;
}
