using System.Collections.Generic;

/// <summary>
/// Tells whether a sighting continues a track: matched against the track's past sightings, with the similarity found
/// (SimilarityComparer; the track groups of the indexers ask it).
/// </summary>
public interface IObjectMatcher
{
    bool Match(HistoryFrame current, List<HistoryFrame> candidates, bool strict, out double similarity);
}
