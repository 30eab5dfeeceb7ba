namespace MideDor.DevCon.CNB.Detection
{
    /// <summary>
    /// None=0 is the default, meaning neither a detection zone nor a mask.
    /// </summary>
    public enum DetectionAreaType
    {
        /// <summary>
        /// Не определено.
        /// </summary>
        None,

        /// <summary>
        /// Задать зону детектирования движениия.
        /// </summary>
        Det,    

        /// <summary>
        /// Задать маску.
        /// </summary>
        Mask
    }
}
