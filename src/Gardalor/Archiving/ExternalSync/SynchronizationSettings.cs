namespace Gardalor.Archiving.ExternalSync
{
    /// <summary>
    /// The external sync worker's queue limit: the replicator's new-frame callback waits while its queue holds this many
    /// frames or more with a key frame among them (or the archive is overloaded), 256 frames (nothing fixes it; the 055
    /// sync reader's queue bound of 2 * 256).
    /// </summary>
    internal static class SynchronizationSettings
    {
        public const int IFrameSkipCount = 256;
    }
}
