/*
 * Ranks cameras by how near their recorded fragments lie to a requested time or time range, and
 * trims video fragments where they run into fragments of the types they depend on. Both ranking
 * methods take each non-pending group that has at least one fragment and score it by its best
 * fragment's distance in seconds. They then sort the pairs ascending, with camera Id breaking
 * ties. The trimming method first records a begin time for each fragment type, then cuts or drops
 * each fragment against the begin times of its dependence types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;

internal class ArchiveFragmentUtils
{
    public static List<KeyValuePair<Camera, double>> CalculateSortedAscByClosestFragments(
        IEnumerable<ArchiveFragmentGroup> cameraInfos,
        DateTime time)
    {
        var result = new List<KeyValuePair<Camera, double>>();

        foreach (var camInfo in cameraInfos)
        {
            if (camInfo.Fragments.Any() && !camInfo.IsPending)
            {
                // A group scores as its closest fragment, so one fragment covering the time makes
                // the whole camera score zero.
                double distance = camInfo.Fragments
                    .Min(fragment => GetTimeDistance(fragment, time));

                result.Add(
                    new KeyValuePair<Camera, double>(
                        camInfo.ArchiveInfo,
                        distance
                        )
                    );
            }
        }

        result.Sort(CompareCamAndDistance);

        return result;
    }

    public static List<KeyValuePair<Camera, double>> GetFragmentsWithinRange(
        IEnumerable<ArchiveFragmentGroup> cameraInfos, 
        DateTime from, 
        DateTime to, 
        bool direction, 
        int fragmentsCount)
    {
        var result = new List<KeyValuePair<Camera, double>>();

        // The reserve grows with the requested count in whole seconds, because of integer
        // division, and has a floor of 3. For example, fragmentsCount 20 gives 4 seconds, while 10
        // gives max(2, 3) = 3 seconds.
        TimeSpan musttBeTimeReserve =
                 TimeSpan.FromSeconds(Math.Max(fragmentsCount / 5, 3));

        foreach (var camInfo in cameraInfos)
        {
            if (camInfo.Fragments.Any() && !camInfo.IsPending)
            {
                // A camera whose every fragment misses the range still gets an entry, scored
                // double.MaxValue, which the sort places last.
                double distance = camInfo.Fragments
                    .Min(fragment => GetTimeDistance(fragment, from, to, direction, musttBeTimeReserve));

                result.Add(
                    new KeyValuePair<Camera, double>(
                        camInfo.ArchiveInfo,
                        distance
                        )
                    );
            }
        }

        result.Sort(CompareCamAndDistance);

        return result;
    }

    /// <summary>
    /// Orders by distance first, then by camera Id, so equal distances still come out in a
    /// repeatable order.
    /// </summary>
    private static int CompareCamAndDistance(KeyValuePair<Camera, double> first, KeyValuePair<Camera, double> second)
    {
        int cmp = first.Value.CompareTo(second.Value);
        if (cmp != 0) return cmp;

        return first.Key.Id.CompareTo(second.Key.Id);
    }

    /// <summary>
    /// Bounds are inclusive, so a time on either edge scores zero. Otherwise the score is the
    /// seconds to the nearer edge: fragment 10:00–10:05 with time 10:07 gives min(420, 120) = 120.
    /// </summary>
    private static double GetTimeDistance(RecordFragment fragment, DateTime time)
    {
        if ((fragment.FromTimeUtc <= time) && (time <= fragment.ToTimeUtc))
        {
            return 0;
        }

        var begDiff = Math.Abs((fragment.FromTimeUtc - time).TotalSeconds);
        var endDiff = Math.Abs((fragment.ToTimeUtc - time).TotalSeconds);

        var result = Math.Min(begDiff, endDiff);
        return result;
    }

    /// <summary>
    /// Swaps the two values in place when they arrive reversed, so callers may pass from and to in
    /// either order.
    /// </summary>
    private static void SortDateTimeInterval(ref DateTime from, ref DateTime to)
    {
        if (from <= to) return;

        var temp = from;

        from = to;
        to = temp;
    }

    private static double GetTimeDistance(
        RecordFragment fragment,
        DateTime from,
        DateTime to,
        bool requestDirection,
        TimeSpan musttBeTimeReserve)
    {
        DateTime begI = from;
        DateTime endI = to;
        // Ordering local copies lets the rest of the method treat begI as the earlier bound
        // whatever the playback direction.
        SortDateTimeInterval(ref begI, ref endI);

        // A fragment counts only if it reaches more than the reserve into the range at each end.
        // With range 10:00–10:10 and a 3 s reserve, a fragment ending at 10:00:02 is rejected
        // because it ends before 10:00:03.
        if (fragment.ToTimeUtc < begI + musttBeTimeReserve ||
                fragment.FromTimeUtc > endI - musttBeTimeReserve )
        {
            return double.MaxValue;
        }

        // A fragment spanning the whole range scores zero.
        if (fragment.FromTimeUtc <= begI && endI <= fragment.ToTimeUtc)
        {
            return 0;
        }

        // Otherwise the distance is measured from the range start when requestDirection is true
        // and from the range end when it is false.
        var time = requestDirection ? begI : endI;

        var begDiff = Math.Abs((fragment.FromTimeUtc - time).TotalSeconds);
        var endDiff = Math.Abs((fragment.ToTimeUtc - time).TotalSeconds);

        var result = Math.Min(begDiff, endDiff);
        return result;
    }

    /// <summary>
    /// Returns only the kept fragments, in input order. Each kept fragment is a new object whose
    /// end is limited by changeBeginTime to the begin time derived from its dependence types.
    /// </summary>
    public static List<VideoFragment> TrimOverlappingFragments(List<VideoFragment> oldFragments)
    {
        //Каждому типу фрагментов сопоставляем дату начала
        var beginTimes = GetBeginTimes(
            oldFragments.GroupBy(
                fragment => fragment.FragmentType).ToList());

        //Заполняем недостающие отсутствующие типы фрагментов датой max
        foreach (FragmentTypes fragType in System.Enum.GetValues(typeof(FragmentTypes)))
        {
            // An absent type gets DateTime.MaxValue, so it places no limit on fragments that
            // depend on it.
            if (!beginTimes.ContainsKey(fragType))
                beginTimes.Add(fragType, System.DateTime.MaxValue);
        }

        var newVideoFragments = new List<VideoFragment>();
        // Each type lists the types that take precedence over it. Video lists none, so its limit
        // stays at MaxValue, videoAndAudio yields to video, and videoWithSignatures yields to
        // both. Every fragment's type must be a key here, or the indexer below throws
        // KeyNotFoundException.
        var fragmentTypesDependence = new Dictionary<FragmentTypes, List<FragmentTypes>>
            {
                {FragmentTypes.video, new List<FragmentTypes>()},
                {FragmentTypes.videoAndAudio, new List<FragmentTypes> {FragmentTypes.video}}, 
                {FragmentTypes.videoWithSignatures, new List<FragmentTypes>{FragmentTypes.video,FragmentTypes.videoAndAudio}}
            };

        foreach (var frag in oldFragments)
        {
            var dependenceTypes = fragmentTypesDependence[frag.FragmentType];
            var newBeginTimestamp = System.DateTime.MaxValue;
            foreach (var depType in dependenceTypes)
            {
                newBeginTimestamp = TimeHelper.GetMin(newBeginTimestamp, beginTimes[depType]).Value;
            }

            // A fragment starting at or after the limit is dropped. With video beginning at 12:00,
            // a videoAndAudio fragment 11:50–12:10 is kept with its end moved to 12:00, and one
            // starting at 12:05 is removed.
            if (frag.begLink.timestmp < newBeginTimestamp)
            {
                var newFrag = changeBeginTime(newBeginTimestamp, frag);
                newVideoFragments.Add(newFrag);
            }
        }

        return newVideoFragments;
    }
    
    /// <summary>
    /// Keeps the begin link and rebuilds only the end link. The new end link reuses the old source
    /// id and physical link, with its timestamp taken from TimeHelper.GetMin of time and the old
    /// end.
    /// </summary>
    private static VideoFragment changeBeginTime(System.DateTime time, VideoFragment fragment)
    {
        var endTimestamp =
                    TimeHelper.GetMin(time, fragment.endLink.timestmp).Value;

        var srcId = fragment.endLink.srcid;
        var physicLink = fragment.endLink.physicLink;

        var endLink = new Gardalor.Archiving.FrameLink(srcId, endTimestamp, physicLink);
        return new VideoFragment(fragment.id, fragment.begLink, endLink, fragment.FragmentType);
    }

    private static Dictionary<FragmentTypes, System.DateTime> GetBeginTimes(List<IGrouping<FragmentTypes, VideoFragment>> grouped_list)
    {
        var result = new Dictionary<FragmentTypes, System.DateTime>();
        foreach (var group in grouped_list)
        {
            if (group.Any())
            {
                // Takes the first fragment of each group in input order, so this is the group's
                // earliest begin only when the input is already ordered by begin time.
                var minTime = group.First().begLink.timestmp;
                result.Add(group.Key, minTime);
            }
        }
        return result;
    }
}
