/// <summary>
/// Holds a channel's enabled flag and level; IsSameAs treats two keys as equal only when both
/// values match.
/// </summary>
internal class ChannelStatusKey
{
    bool _isEnabled;

    int _level;

    public bool IsEnabled
    {
        get => _isEnabled;
        set => _isEnabled = value;
    }

    public int Level
    {
        get => _level;
        set => _level = value;
    }

    public bool IsSameAs(ChannelStatusKey other)
    {
        return IsEnabled == other.IsEnabled && Level == other.Level;
    }
}
