namespace MideDor.DevCon.Vivotek.Models.Vivotek_6xxxCam.Video
{
    /// <summary>
    /// VCM command types.
    /// </summary>
    public enum VcmCommandType
    {
        /// <summary>
        /// The init 1.
        /// </summary>
        Init1 = 0,
        /// <summary>
        /// The init 2.
        /// </summary>
        Init2 = 1,
        /// <summary>
        /// The setup.
        /// </summary>
        Setup = 2,
        /// <summary>
        /// The init 3_ 1.
        /// </summary>
        Init3_1 = 3,
        /// <summary>
        /// The init 3_ 2.
        /// </summary>
        Init3_2 = 4,
        /// <summary>
        /// The send "start" command.
        /// </summary>
        Start = 5,
        /// <summary>
        /// The location.
        /// </summary>
        Location = 6,
        /// <summary>
        /// The keep alive.
        /// </summary>
        KeepAlive = 7,
        /// <summary>
        /// The stop.
        /// </summary>
        Stop = 8,
        /// <summary>
        /// The close.
        /// </summary>
        Close = 9
    }

    /// <summary>
    /// The vcm stream types.
    /// </summary>
    public enum VcmStreamType
    {
        /// <summary>
        /// The video only.
        /// </summary>
        VideoOnly = 0,
        /// <summary>
        /// The audio only.
        /// </summary>
        AudioOnly = 1,
        /// <summary>
        /// The video and audio.
        /// </summary>
        VideoAndAudio = 2,
        /// <summary>
        /// The none.
        /// </summary>
        None = 3
    }

    /// <summary>
    /// The vcm types.
    /// </summary>
    public enum VCMtype
    {
        /// <summary>
        /// The jpeg.
        /// </summary>
        JPEG = 1,
        /// <summary>
        /// The mp 4_ v.
        /// </summary>
        MP4V = 2,
        /// <summary>
        /// The h 263.
        /// </summary>
        H263 = 3,
        /// <summary>
        /// The aac.
        /// </summary>
        AAC = 4
    }
}
