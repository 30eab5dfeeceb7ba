/*
 * Stateless helpers around interactive and indexator search. They match candidate links to
 * targets, prepare indexator parameters and derive a threshold, move a channel's search start past
 * a found link, filter links by color-index similarity, and turn PostgreSQL SQLSTATE codes into
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using InteractiveSearch.Common;

internal static class SearchHelpers
{
    /// <summary>
    /// For each target, this picks the first candidate from the same source that either lies within
    /// 0.2 s of it and contains its center, or belongs to its group. The result holds at most one
    /// candidate per target, and the same candidate can appear for several targets.
    /// </summary>
    public static List<FramePartLink> FilterLinksByProximity(List<FramePartLink> candidates,
        List<FramePartLink> targets)
    {
        var result = new List<FramePartLink>();
        for (var i = 0; i < targets.Count; i++)
        {
            var target = targets[i];
            for (var j = 0; j < candidates.Count; j++)
            {
                var candidate = candidates[j];
                // The center is the rectangle's midpoint, so a target at X=10, Y=20, 40×60 gives
                // (30, 50).
                var targetCenter = new Point(target.position.X + (target.position.Width / 2.0),
                    target.position.Y + (target.position.Height / 2.0));
                var sameSource = target.srcid == candidate.srcid;
                var closeInTime = Math.Abs((target.timestmp - candidate.timestmp).TotalSeconds) < 0.2;
                var containsCenter = candidate.position.Contains(targetCenter);
                var matchesPosition = closeInTime && containsCenter;
                var isGroupMember = candidate.GroupId != Guid.Empty && candidate.GroupId == target.id;
                var isMatch = matchesPosition || isGroupMember;
                if (sameSource && isMatch)
                {
                    result.Add(candidate);
                    break;
                }
            }
        }

        return result;
    }

    public static void PrepareIndexatorSearch(IndexatorSearchParams searchParams, IIndexator indexator)
    {
        // Existing pattern indexes mean the parameters are already prepared, so repeated calls do
        // nothing.
        if (searchParams.DeserializedPatternIndexes != null)
        {
            return;
        }

        if (searchParams.SearchCondition == SearchPatternCondition.AverageColor)
        {
            searchParams.ConstructAverageIndexes(indexator);
        }
        else
        {
            searchParams.ConstructPatternIndexes();
        }

        // A threshold whose magnitude is below 0.01 counts as unset. Any other value is kept as
        // given.
        if (!(Math.Abs(searchParams.Threshold) < 0.01))
        {
            return;
        }

        // With exactly one pattern, the threshold becomes that pattern's own object score. With
        // several patterns, it becomes 0.0.
        if (searchParams.ObjectPatterns.Count == 1)
        {
            searchParams.Threshold = ((McIndex)searchParams.ObjectPatterns.Single().GetDeserializedIndex()).ObjectIndex.Score;
        }
        else
        {
            searchParams.Threshold = 0.0;
        }
    }

    public static bool HasIndexatorParams(InteractiveSearchParams searchParams)
    {
        return searchParams.IndexatorParams != null;
    }

    public static void UpdateChannelFromLink(FramePartLink link,
        List<InteractiveSearchChannelParams> channels)
    {
        // Starting one tick after the found link keeps the next search from returning the same
        // frame again.
        var oneTick = new TimeSpan(1L);
        for (var i = 0; i < channels.Count; i++)
        {
            if (channels[i].Channel != link.srcid)
            {
                continue;
            }

            // Only the first channel matching the link's source is updated. ToTime is kept and
            // StartObject records the found link.
            channels[i] = new InteractiveSearchChannelParams
            {
                Channel = link.srcid, FromTime = link.timestmp + oneTick, ToTime = channels[i].ToTime, StartObject = link.id
            };

            return;
        }
    }

    public static List<FramePartLink> FilterByColorDistance(List<FramePartLink> links,
        IndexatorSearchParams searchParams)
    {
        var result = new List<FramePartLink>(links.Count);
        foreach (var link in links)
        {
            // Links whose index does not deserialize to a MotionObjectIndex are dropped.
            var index = IndexSerializer.GetInstance()
                .Deserialize(link.index) as MotionObjectIndex;
            if (index != null && IsSimilarEnough(index, searchParams, out var distance))
            {
                // This writes the distance onto the caller's link objects, and FrameGrouper later
                // uses it to choose the best frame.
                link.ColorDistance = distance;
                result.Add(link);
            }
        }

        return result;
    }

    public static bool IsSimilarEnough(MotionObjectIndex index, IndexatorSearchParams searchParams,
        out float distance)
    {
        // A link is accepted when its pattern-match count reaches the count the parameters
        // require.
        var threshold = searchParams.GetSimilarCountToAcceptForIndexator();
        return index.CountPatternMatches(searchParams, out distance) >= threshold;
    }

    public static string TranslateDbError(string sqlState)
    {
        // These are standard PostgreSQL SQLSTATE codes: 28000 is an invalid authorization
        // specification, 28P01 an invalid password and 42501 an insufficient privilege.
        switch (sqlState)
        {
            case "28000":
                return "Invalid authorization specification";
            case "28P01":
                return "Invalid username or password";
            case "42501":
                return "Insufficient privilege";
            default:
                return "Other error";
        }
    }

    private static double ComputeOverlapRatio(Rect first, Rect second)
    {
        var intersection = first;
        var union = first;
        intersection.Intersect(second);
        union.Union(second);
        // The denominator is the bounding rectangle of both rectangles, not their true union area.
        // Two 10×10 squares offset 5 horizontally give 50 / 150 = 1/3.
        return (intersection.Width * intersection.Height) / (union.Width * union.Height);
    }
}
