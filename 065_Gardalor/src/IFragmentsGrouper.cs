/*
 * Declares one operation that turns a list of archive fragments into fragment groups, given
 * playback parameters that must not be null.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Frames;
using JetBrains.Annotations;

// ReSharper disable once CheckNamespace

internal interface IFragmentsGrouper
{
    List<ArchiveFragmentGroup> GroupFragments([NotNull] PlaybackParams playbackParams,
        List<ArchiveFragment> fragments);
}
