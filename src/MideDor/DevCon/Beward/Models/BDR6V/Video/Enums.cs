/*
 * Audio codec codes (G.711 at 6 and 7, G.726 rates at 0 to 3) and a payload kind for video, audio
 * or undefined.
 */
namespace MideDor.DevCon.Beward.Models.BDR6V.Video
{
    internal enum Beward_BDR_AudioCodecType
    {
        G711U = 7,
        G711A = 6,
        G726_16k = 0,
        G726_24k = 1,
        G726_32k = 2,
        G726_40k = 3
    }

    internal enum Beward_BDR_PayloadType
    {
        Video = 0,
        Audio = 1,
        Undefined = 2
    }
}
