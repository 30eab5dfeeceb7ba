namespace MideDor.DevCon.Wapa.Video
{
    /// <summary>
    /// The hei payload types.
    /// </summary>
    public enum HeiPayloadType : byte
    {
        /// <summary>
        /// The i frame.
        /// </summary>
        IFrame,
        /// <summary>
        /// The p frame.
        /// </summary>
        PFrame = 0x80,      
        /// <summary>
        /// The i frame cif.
        /// </summary>
        IFrameCif = 0x02,     
        /// <summary>
        /// The p frame cif.
        /// </summary>
        PFrameCif = 0x82,    
        /// <summary>
        /// The audio.
        /// </summary>
        Audio = 0x01         
    }
}
