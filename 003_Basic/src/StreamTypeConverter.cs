using Gardalor;
using Gardalor.IpDevices;

/// <summary>
/// Maps between stream kinds; the secondary kinds mirror the primary ones one for one.
/// </summary>
internal static class StreamTypeConverter
{
    /// <summary>
    /// True if any primary-group flag is set, so a combined flags value also counts; None gives
    /// false.
    /// </summary>
    public static bool IsPrimaryStreamGroup(this ChannelStreamTypes channelStreamTypes)
    {
        return (channelStreamTypes & 
            (ChannelStreamTypes.ExtendedMjpeg | 
            ChannelStreamTypes.Mjpeg | 
            ChannelStreamTypes.Extended | 
            ChannelStreamTypes.Primary)) != ChannelStreamTypes.None; 
    }

   /// <summary>
   /// Same test over the secondary-group flags; a value can pass both this and the primary test if
   /// it carries flags from both groups.
   /// </summary>
   public static bool IsSecondaryStreamGroup(this ChannelStreamTypes channelStreamTypes)
   {
       return (channelStreamTypes & (ChannelStreamTypes.ExtendedMjpegSecondary | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.ExtendedSecondary | ChannelStreamTypes.PrimarySecondary)) != ChannelStreamTypes.None;
   }

    /// <summary>
    /// Matches exact single values only: ExtendedMjpeg, its secondary pair, None or combined flags
    /// all give Undefined.
    /// </summary>
    public static StreamTypes ToStreamType(this ChannelStreamTypes aStreamTypes)
    {
        switch (aStreamTypes)
        {
            case ChannelStreamTypes.Primary:
            case ChannelStreamTypes.PrimarySecondary:
                return StreamTypes.Primary;
            case ChannelStreamTypes.Extended:
            case ChannelStreamTypes.ExtendedSecondary:
                return StreamTypes.Extended;
            case ChannelStreamTypes.Mjpeg:
            case ChannelStreamTypes.MjpegSecondary:
                return StreamTypes.Mjpeg;
            case ChannelStreamTypes.ExtraStream: case ChannelStreamTypes.SoundAltStream: return StreamTypes.Extra;
            // The camera's detector and inputs, which the server's channel starts on their own, and the sound sent to the
            // camera (started on the first sound sent), come with its main stream; so does the motion detection a plug-in
            // fills under MotionDetection, which the camera service runs for the server's MdStream, and the sound a plug-in
            // fills under the server's name (SoundMainStream; SoundAltStream with the extra stream).
            case ChannelStreamTypes.MdStream: case ChannelStreamTypes.IO: case ChannelStreamTypes.AudioDirect: case ChannelStreamTypes.MotionDetection: case ChannelStreamTypes.SoundMainStream: return StreamTypes.Main;
            default:
                return StreamTypes.Undefined;
        }
    }

    /// <summary>
    /// Each secondary kind maps to its primary pair; every other input, primary kinds included,
    /// yields ExtendedMjpeg.
    /// </summary>
    public static ChannelStreamTypes ToPrimaryChannelStreamType(this ChannelStreamTypes aStreamTypes)
    {
        switch (aStreamTypes)
        {
            case ChannelStreamTypes.PrimarySecondary: return ChannelStreamTypes.Primary;
            case ChannelStreamTypes.ExtendedSecondary: return ChannelStreamTypes.Extended;
            case ChannelStreamTypes.MjpegSecondary: return ChannelStreamTypes.Mjpeg;
            case ChannelStreamTypes.ExtendedMjpegSecondary: return ChannelStreamTypes.ExtendedMjpeg;

            default: return ChannelStreamTypes.ExtendedMjpeg;
        }
    }

    /// <summary>
    /// The channel stream a stream's video comes on, as the server's channels wire them (StreamProviderBase): the
    /// main, alternative and third stream; any other kind falls back to the main stream.
    /// </summary>
    public static ChannelStreamTypes ToVideoChannelStreamType(this StreamTypes streamType)
    {
        switch (streamType)
        {
            case StreamTypes.Extra: return ChannelStreamTypes.SubStreamB;
            case StreamTypes.Extra2: return ChannelStreamTypes.SubStreamC;
            default: return ChannelStreamTypes.SubStreamA;
        }
    }

    /// <summary>
    /// The channel stream a stream's sound comes on: the main and the alternative stream have one, other kinds none.
    /// </summary>
    public static ChannelStreamTypes ToSoundChannelStreamType(this StreamTypes streamType)
    {
        switch (streamType)
        {
            case StreamTypes.Main: return ChannelStreamTypes.SoundMainStream;
            case StreamTypes.Extra: return ChannelStreamTypes.SoundAltStream;
            default: return ChannelStreamTypes.None;
        }
    }
}
