namespace MideDor.DevCon.KENO.Models.KN_BE_CE_DExxxxxx.Discovery
{
    /// <summary>
    /// The priorities (MacroscopPlugin39 names only Keno).
    /// </summary>
    public enum KenoPriority
    {
        /// <summary>
        /// The keno value.
        /// </summary>
        Keno,
        /// <summary>
        /// The Falcon Eye brand's (006 _MideDor_AssemblyPluginMideDor.cs's BL/DL series) value; nothing else fixes it.
        /// </summary>
        FalconEye
    }
}
