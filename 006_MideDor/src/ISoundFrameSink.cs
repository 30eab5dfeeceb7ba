/// <summary>
/// Takes raw sound frames pushed in one at a time, and can be disposed.
/// </summary>
interface ISoundFrameSink : System.IDisposable {
    
    void PushSoundFrame(Gardalor.Frames.Sound.RawSoundFrame frame);
}
