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
        Keno
    }
}
