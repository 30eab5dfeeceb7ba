namespace MideDor.DevCon.Sony.Ptz
{
    /// <summary>
    /// Generation of Sony camera
    /// </summary>
    internal enum SonyCameraGeneration
    {
        /// <summary>
        /// DEFAULT_GENERATION has the same value, 3, as THIRD_GENERATION, so ToString on 3 may
        /// print either name.
        /// </summary>
        DEFAULT_GENERATION = 3,
        FIRST_GENERATION = 1,
        SECOND_GENERATION = 2,
        THIRD_GENERATION = 3,
        FIFTH_GENERATION = 5,
    }
}
