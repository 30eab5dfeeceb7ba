/*
 * Supplies a channel's video fragments between two times by delegating directly to the archive
 * fragment loader.
 */
using System;
using Gardalor.Archiving;
using System.Collections.Generic;

internal class ArchiveFragmentProvider : IVideoFragmentProvider {
    public IEnumerable<VideoFragment> GetVideoFragments(Guid channelId, DateTime from, DateTime to) {
        return ArchiveFragmentLoader.EnumerateArchiveFragments(channelId, from, to);
    }
}
