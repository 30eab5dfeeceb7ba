namespace MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery
{
    /// <summary>
    /// The priorities.
    /// </summary>
    public enum BelravioPriority
    {
        /// <summary>
        /// The true ip.
        /// </summary>
        TrueIp,

        /// <summary>
        /// The garvolix value.
        /// </summary>
        Garvolix,

        /// <summary>
        /// The belravio value.
        /// </summary>
        Belravio,

        /// <summary>
        /// The melnonex cam.
        /// </summary>
        MelnonexCam,

        /// <summary>
        /// The honeywell.
        /// </summary>
        Honeywell,

        /// <summary>
        /// The melnonex dvr.
        /// </summary>
        MelnonexDvr
    }
}
