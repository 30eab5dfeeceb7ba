using System;

namespace Gardalor.Sound
{
    /// <summary>Fills a buffer of the given size at data with the next sound to play.</summary>
    public delegate void BufferFillEventHandler(IntPtr data, int size);

    /// <summary>A sound output: opened, then played from its fill handler until stopped.</summary>
    public interface ISoundPlayer : IDisposable
    {
        bool Initialize();

        void Play();

        void SyncStop();
    }
}
