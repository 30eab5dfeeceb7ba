namespace MideDor.DevCon.Sony.Detection
{
    /// <summary>
    /// Types of detection areas.
    /// </summary>
    public enum DetectionAreaType
    {
        /// <summary>
        /// Undefined type.
        /// </summary>
        None = 0,

        /// <summary>
        /// Detection area.
        /// </summary>
        Det = 1,

        /// <summary>
        /// Mask area.
        /// </summary>
        Mask = 2
    }
}
