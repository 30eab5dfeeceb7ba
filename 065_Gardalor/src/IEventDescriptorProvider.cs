using System.Collections.Generic;

/// <summary>
/// Вернуть упорядоченную и дополненную список групп с "родовыми"
/// </summary>
internal interface IEventDescriptorProvider
{
    /// <summary>
    /// Fragment groups come back ordered and completed with their generic groups.
    /// </summary>
    List<ArchiveFragmentGroup> LoadFragments(PlaybackParams playbackParams, List<RemoteArchiveInfo> archives);
}
