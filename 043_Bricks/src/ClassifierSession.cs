/// <summary>
/// Builds a ClassifierConfig whose SessionIdPtr points at the session string stored as pinned UTF-8
/// bytes. That pointer stays valid only until Release unpins the bytes, and this includes copies
/// returned by GetNativeConfig.
/// </summary>
public class ClassifierSession
{
    internal ClassifierConfig NativeConfig;
    private readonly PinnedBuffer _session;

    public unsafe ClassifierSession(ProcessorOptions options, float nominal_probability, float lower_probability, Analysis.Bricks.ClassificationPreset preset, string session)
    {
        // The appended NUL lets native code find the end of the string from the pointer alone.
        var id = session + "\0";
        var session_id = System.Text.Encoding.UTF8.GetBytes(id);
        _session = new PinnedBuffer(session_id);

        NativeConfig = new ClassifierConfig()
        {
            Options = options,
            NominalProbability = nominal_probability,
            LowerProbability = lower_probability,
            Preset = (int)preset,
            SessionIdPtr = (byte*)_session.DataPointer
        };
    }

    public void Release()
    {
        _session.Dispose();
    }

    public ClassifierConfig GetNativeConfig()
    {
        return NativeConfig;
    }
}
