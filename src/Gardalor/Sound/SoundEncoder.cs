using System;
using Gardalor.Frames.Sound;

namespace Gardalor.Sound
{
    /// <summary>
    /// Encodes the PCM sound a client sends for a camera's loudspeaker into the codec the camera takes, cut into
    /// portions of a fixed length where the codec settings ask for it.
    /// </summary>
    public abstract class SoundEncoder : IDisposable
    {
        /// <summary>
        /// The frames ready to send, or null while too little sound has built up for one portion.
        /// </summary>
        public abstract RawSoundFrame[] Encode(RawPCMFrame pcmFrame);

        /// <summary>
        /// How long one portion plays, in milliseconds: the sender paces the portions by it.
        /// </summary>
        public abstract int GetPortionLengthMs();

        public abstract void Dispose();
    }
}
