class ConfigRuleProvider : IThinningRuleProvider
{
    private readonly IRecordIndex _recordIndex;

    public ConfigRuleProvider(IRecordIndex a)
    {
        _recordIndex = a;
    }

    /// <summary>
    /// A drive with no record in the index gets the disabled layer.
    /// </summary>
    public ThinningLayer FindEntry(ArchiveDrive a)
    {
        ActualChannelDef b;
        if (!_recordIndex.TryGetRecordItem(a, out b) || b == null)
            return ThinningLayer.Disabled;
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
