internal partial class ArchiveContext
{
    public ChannelOwner Owner { get; private set; }

    public FileAccessEvent Session { get; private set; }

    public PointD Parameters { get; private set; }

    public bool IsSecondary { get; private set; }

    /// <summary>
    /// The four values are stored as given, without null checks. The private setters leave only
    /// ArchiveContext's own code able to reassign them.
    /// </summary>
    public ArchiveContext(ChannelOwner owner, FileAccessEvent session, PointD parameters, bool isSecondary)
    {
        Owner = owner;
        Session = session;
        Parameters = parameters;
        IsSecondary = isSecondary;
    }
}
