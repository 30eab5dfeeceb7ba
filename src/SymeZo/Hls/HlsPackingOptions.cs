/*
 * Settings handed to the packager: a sound switch, the playlist name, and the video and audio
 * encoding options. HlsWriter builds one from the first I-frame, with sound passed as false.
 */
using System.Runtime.CompilerServices;

namespace SymeZo.Hls
{
    class HlsPackingOptions
    {
        public readonly bool IsSoundOn;
        /// <summary>
        /// Forwarded to the packager's IO layer together with the result receiver.
        /// </summary>
        public readonly string PlayListName;
        public readonly HlsVideoStreamPackingOptions VideoStreamPackingOptions;
        public readonly HlsAudioStreamPackingOptions AudioStreamPackingOptions;

        public HlsPackingOptions(bool isSoundOn, HlsVideoStreamPackingOptions videoStreamPackingOptions, HlsAudioStreamPackingOptions audioStreamPackingOptions, string playListName)
        {
            this.IsSoundOn = isSoundOn;
            this.VideoStreamPackingOptions = videoStreamPackingOptions;
            this.AudioStreamPackingOptions = audioStreamPackingOptions;
            this.PlayListName = playListName;
        }
    }
}
