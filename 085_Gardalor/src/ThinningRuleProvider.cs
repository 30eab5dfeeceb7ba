class ConfigRuleProvider : IThinningRuleProvider
{
    private readonly IRecordIndex _recordIndex;

    public ConfigRuleProvider(IRecordIndex a)
    {
        _recordIndex = a;
    }

    /// <summary>
    /// The result of TryGetRecordItem is ignored, so a missing record leaves b at its default and
    /// b.Layer is read anyway.
    /// </summary>
    public ThinningLayer FindEntry(ArchiveDrive a)
    {
        ActualChannelDef b;
        _recordIndex.TryGetRecordItem(a, out b);
        return b.Layer;
    }
}

public class ThinningLayer // тут хранится информация о слое
{
    public readonly bool IsEnabled;

    public readonly int Level;

    public readonly double RequiredFps; // значениеFps

    private ThinningLayer() {}

    /// <summary>
    /// Level 0 marks the main layer; the planner uses 1 and 2 for the reduced layers.
    /// </summary>
    public ThinningLayer(bool a, int b, double e)
    {
        IsEnabled = a;

        Level = b;

        RequiredFps = e;
    }

    public static readonly ThinningLayer Disabled = new ThinningLayer(false, 0, 0);

}
