/*
 * Speech codecs chosen at SpeechCodecNative init; G711A is 0 and GSMAMR is 5.
 */
namespace QuabeTec.PlatformInvoke
{
    public enum GStandart
    {
        G711A,
        G711U,
        G7221,
        G726,
        G729A,
        GSMAMR
    }
}
