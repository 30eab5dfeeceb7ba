namespace AutoVPRSPlugin.Util
{
    /// <summary>
    /// The direction of vehicle motion.
    /// </summary>
    public enum VodiMotiondir
    {
        /// <summary>
        /// Numbering has a gap: there is no value 1, and compass directions run 3 to 10.
        /// </summary>
        VodiK_INVAL_MDIR = -1,
        /// <summary>
        /// Vehicle is not moving, no direction.
        /// </summary>
        VodiK_NULL_MDIR = 0,
        /// <summary>
        /// The direction can not be determined; check it for 2 direction combinations. 
        /// </summary>
        VodiK_UNK_MDIR = 2,
        VodiK_NORTH_MDIR = 3,
        VodiK_NORTH_EAST_MDIR = 4,
        VodiK_EAST_MDIR = 5,
        VodiK_SOUTH_EAST_MDIR = 6,
        VodiK_SOUTH_MDIR = 7,
        VodiK_SOUTH_WEST_MDIR = 8,
        VodiK_WEST_MDIR = 9,
        VodiK_NORTH_WEST_MDIR = 10,

        VodiK_QWERTY_MDIR = 11
    }
}
