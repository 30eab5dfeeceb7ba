namespace AbandonedObject.Common
{
    /// <summary>
    /// Deleting is the first member, so it is the default value of a fresh record's State.
    /// </summary>
    public enum AbanState
    {
        Deleting,
        Warning,
        Alert,
        // A warning the viewer dismissed (100's visualiser): kept, neither framed nor labelled.
        Idle
    }
}
