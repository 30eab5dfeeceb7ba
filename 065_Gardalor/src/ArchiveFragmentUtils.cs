/*
 * Ranks archives by how close their recorded fragments come to a requested time, and trims video
 * fragments that overlap fragments of a higher-priority type. CalculateDistances and
 * ComputeDistancesInRange both skip groups that have no fragments or are marked complete. For each
 * remaining group they keep the smallest per-fragment distance in seconds and sort the list
 * ascending, breaking ties by archive Rank. The range variant also gives double.MaxValue to
 * fragments that reach too little into the requested span. TrimOverlappingVideoFragments cuts each
 * fragment at the start time of the types that outrank it.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Gardalor.Archiving;
using Gardalor.NewArchive;

internal class ArchiveFragmentUtils
{
    public static List<KeyValuePair<RemoteArchiveInfo, double>> CalculateDistances(IEnumerable<ArchiveFragmentGroup> records, DateTime frameTime)
    {
        var sortedIntervals = new List<KeyValuePair<RemoteArchiveInfo, double>>();
        foreach (var record in records)
        {
            if (!record.Fragments.Any())
                continue;
            if (record.IsComplete)
                continue;
			
            // A fragment that contains frameTime scores 0, so any group covering that moment sorts
            // ahead of the others.
            var seconds = record.Fragments.Min(fragment => CalculateDistanceToInterval(fragment, frameTime));
            sortedIntervals.Add(new KeyValuePair<RemoteArchiveInfo, double>(record.Archive, seconds));
        }
        sortedIntervals.Sort(CompareByDistance);
        return sortedIntervals;
    }

    private static int CompareByDistance(KeyValuePair<RemoteArchiveInfo, double> pair1, KeyValuePair<RemoteArchiveInfo, double> pair2)
    {
        var resultOfValueComparision = pair1.Value.CompareTo(pair2.Value);
        if (resultOfValueComparision != 0)
            return resultOfValueComparision;
        return pair1.Key.Rank.CompareTo(pair2.Key.Rank);
    }

    /// <summary>
    /// The distance is to the nearer edge. For example, a fragment from 10:00 to 10:05 and a
    /// frameTime of 10:07 give min(420, 120) = 120 seconds.
    /// </summary>
    private static double CalculateDistanceToInterval(RecordFragment fragment, DateTime frameTime)
    {
        if (fragment.FromTimeUtc <= frameTime && frameTime <= fragment.ToTimeUtc)
            return 0;


        var seconds1 = Math.Abs((fragment.FromTimeUtc - frameTime).TotalSeconds);
        var seconds2 = Math.Abs((fragment.ToTimeUtc - frameTime).TotalSeconds);
        return Math.Min(seconds1, seconds2);
    }

    public static List<KeyValuePair<RemoteArchiveInfo, double>> ComputeDistancesInRange(IEnumerable<ArchiveFragmentGroup> records, 
        DateTime requestTime, DateTime lastProcessedTime, bool isForward, int minFragmentsCount)
    {
        var sortedIntervals = new List<KeyValuePair<RemoteArchiveInfo, double>>();
        // Integer division: a minFragmentsCount of 20 gives 4, and anything below 20 gives the
        // floor of 3. The result is used below as a margin in seconds.
        int needFragmentsOnSide = Math.Max(minFragmentsCount / 5, 3);
        foreach (var record in records)
        {
            if (!record.Fragments.Any())
                continue;
            if (record.IsComplete)
                continue;

            var durationInSeconds = record.Fragments.Min(fragment => CalculateDistanceToPoint(fragment, lastProcessedTime, requestTime, isForward, TimeSpan.FromSeconds(needFragmentsOnSide)));
            sortedIntervals.Add(new KeyValuePair<RemoteArchiveInfo, double>(record.Archive, durationInSeconds));
        }
        sortedIntervals.Sort(CompareByDistance);
        return sortedIntervals;
    }

    /// <summary>
    /// Swaps the values so that time1 &lt;= time2, which lets CalculateDistanceToPoint accept its
    /// two times in either order.
    /// </summary>
    private static void SortTimes(ref DateTime time1, ref DateTime time2)
    {
        if (time1 > time2)
        {
            DateTime t = time1;
            time1 = time2;
            time2 = t;
        }
    }

    private static double CalculateDistanceToPoint(RecordFragment fragment, DateTime time1, DateTime time2, bool isFromTopToTail, TimeSpan minFragmentsDuration)
    {
        DateTime from = time1; DateTime to = time2;
        SortTimes(ref from, ref to);

        // A fragment that ends before from + margin, or starts after to - margin, overlaps the
        // span by less than the margin. It gets double.MaxValue, which sorts after every real
        // distance. For example, with a span of 10:00 to 10:10 and a 3 s margin, a fragment ending
        // at 10:00:02 is rejected.
        bool isIntervalTooShort = fragment.ToTimeUtc < from + minFragmentsDuration || fragment.FromTimeUtc > to - minFragmentsDuration; 
        if (isIntervalTooShort)
            return double.MaxValue;

        if (fragment.FromTimeUtc <= from && fragment.ToTimeUtc >= to)
            return 0;
        
        // The distance is measured from the earlier time when isFromTopToTail is set, and from the
        // later time otherwise.
        var requestTime = isFromTopToTail ? from : to;

        var secondsFromIFrameToFragmentBeg = Math.Abs((fragment.FromTimeUtc - requestTime).TotalSeconds);
        var secondsFromIFrameToFragmentEnd = Math.Abs((fragment.ToTimeUtc - requestTime).TotalSeconds);
        return Math.Min(secondsFromIFrameToFragmentBeg, secondsFromIFrameToFragmentEnd);
    }

    public static List<VideoFragment> TrimOverlappingVideoFragments(List<VideoFragment> fragments)
    {
        // Each present type maps to the begin time of its first fragment in input order, which is
        // not necessarily the earliest one.
        var groupsDictionary = CallculateGroupedFragments(fragments.GroupBy(fragment => fragment.FragmentType).ToList());

        // Types with no fragments get DateTime.MaxValue, so they never shorten anything.
        foreach (FragmentTypes type in Enum.GetValues(typeof(FragmentTypes)))
        {
            if (!groupsDictionary.ContainsKey(type))
                groupsDictionary.Add(type, DateTime.MaxValue);
        }

        #region Узнаём какое время обрезать	

        var result = new List<VideoFragment>();

        // Authenticity is never cut. Motion is cut where the first Authenticity fragment begins.
        // Both is cut at the earlier of the Authenticity and Motion start times.
        var dependecyDictionary = new Dictionary<FragmentTypes, List<FragmentTypes>>()
        {
            {FragmentTypes.Authenticity, new List<FragmentTypes>()},
            {FragmentTypes.Motion, new List<FragmentTypes>() { FragmentTypes.Authenticity } },
            {FragmentTypes.Both, new List<FragmentTypes>() { FragmentTypes.Authenticity, FragmentTypes.Motion }}
        };

        foreach (var fragment in fragments)
        {
            var listOfDependecies = dependecyDictionary[fragment.FragmentType];
            var timeTillEnd = DateTime.MaxValue;
            foreach (var dependecier in listOfDependecies)
            {
                timeTillEnd = Gardalor.Util.DateTimeUtils.Min(timeTillEnd, groupsDictionary[dependecier]).Value;
            }

            // A fragment that starts at or after its cut time is dropped entirely. For example,
            // Motion from 10:00 to 10:10 with Authenticity starting at 10:05 becomes 10:00 to
            // 10:05.
            if (fragment.begLink.timestmp < timeTillEnd)
            {
                var cutedFragment = CutVideoFragment(timeTillEnd, fragment);
                result.Add(cutedFragment);
            }
        }
        #endregion

        return result;
    }

    private static VideoFragment CutVideoFragment(DateTime time, VideoFragment videoFregment)
    {
        // Min keeps the original end when it is earlier than the cut time. Only the end timestamp
        // changes; the source id and physical link are carried over.
        var endTime = Gardalor.Util.DateTimeUtils.Min(time, videoFregment.endLink.timestmp).Value;
        var endLink = new FrameLink(videoFregment.endLink.srcid, endTime, videoFregment.endLink.physicLink);
        var result = new VideoFragment(videoFregment.id, videoFregment.begLink, endLink,
                                       videoFregment.FragmentType);
        return result;
    }

    private static Dictionary<FragmentTypes, DateTime> CallculateGroupedFragments(
        List<IGrouping<FragmentTypes, VideoFragment>> groups)
    {
        var result = new Dictionary<FragmentTypes, DateTime>();
        foreach (var group in groups)
        {
            if (group.Any())
            {
                var firstDate = group.First().begLink.timestmp;
                result.Add(group.Key, firstDate);
            }
        }
        return result;
    }
}
