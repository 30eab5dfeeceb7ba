/*
 * Splits a flat list of frame-part links into groups and then thins each group down to a few
 * representatives. GroupFrameParts first groups by id, then optionally cuts each group at time
 * gaps, then optionally cuts it into subgroups and chains them by position, with each stage
 * consuming the previous stage's output. KeepFirstAndLast and SelectRepresentatives take those
 * groups by reference and replace them with smaller groups. CountDuplicateIds checks the result
 * for the same id appearing twice within one group. The two Split flags are instance state read by
 * GroupFrameParts, so they must be set before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;

public class FrameGrouper
{
    // куча формируется из объектов, идущих по сплошь без перерывов на время и с одинаковым id
    public bool GroupFrameParts(List<FramePartLink> frameParts, out List<List<FramePartLink>> groups)
    {
        // Any exception from the helpers ends here with groups set to null and a false return; a
        // false return therefore always means groups is null.
        try
        {
            groups = FrameGroupHelper.GroupById(frameParts);

            // A null result from GroupById returns true with groups still null, so callers must
            // check groups itself and not only the return value.
            if (groups == null)
                return true;

            // Each id group gets a timestamp list parallel to its members, and SplitByTimeGaps
            // cuts it using MaxTimeGap; the pieces are appended in order, so one input group can
            // become several output groups.
            if (_splitByTime)
            {
                List<List<FramePartLink>> source = groups;
                groups = new List<List<FramePartLink>>();
                for (int i = source.Count, ci = 0; ci < i; ci++)
                {
                    List<DateTime> sb = GetTimestamps(source[ci]);
                    List<List<FramePartLink>> ss = TrackMatching.SplitByTimeGaps(source[ci], sb, GroupingConstants.MaxTimeGap);
                    for (int e = ss.Count, ei = 0; ei < e; ei++)
                    {
                        groups.Add(ss[ei]);
                    }
                }
            }

            // When both flags are on, this stage works on the time-split groups, not on the raw id
            // groups.
            if (_splitByPosition)
            {
                List<List<FramePartLink>> source = groups;
                groups = new List<List<FramePartLink>>();
                for (int i = source.Count, ci = 0; ci < i; ci++)
                {
                    List<List<FramePartLink>> ss = FrameGroupHelper.SplitIntoSubgroups(source[ci]);

                    // Positions and timestamps are built parallel to ss, one entry per subgroup,
                    // so ChainGroupMatches receives three lists of the same length.
                    List<List<System.Windows.Point>> pn = GetPositions(ss);
                    List<DateTime> sb = GetTimestamps(ss);
                    List<List<FramePartLink>> cs = TrackMatching.ChainGroupMatches(ss, pn, sb,
                        GroupingConstants.MaxChainDistance);
                    for (int e = cs.Count, ei = 0; ei < e; ei++)
                    {
                        groups.Add(cs[ei]);
                    }
                }
            }
        }
        catch (Exception pex)
        {
            groups = null;
            ErrorLogger.LogException(pex, "Ошибка при группировке объектов.");
            return false;
        }

        return true;
    }

    // Оставляет в каждой непустой кучке только хронологически первый и последний объекты.
    // Если кучка состоит из одного объекта - оставляет его.
    // Если во всех кучках не было ни одного объекта - кучки не изменятся.
    public bool KeepFirstAndLast(ref List<List<FramePartLink>> groups)
    {
        // Returns false without touching groups when the list is null or has no groups.
        if (groups == null || groups.Count == 0)
        {
            return false;
        }
        List<List<FramePartLink>> result = new List<List<FramePartLink>>();
        int groupCount = groups.Count;
        int objectCount = 0;
        for (int gi = 0; gi < groupCount; gi++)
        {
            // Null and empty groups are dropped from the result rather than copied as empty
            // groups.
            if (groups[gi] != null && groups[gi].Count > 0)
            {
                List<FramePartLink> selected = new List<FramePartLink>();
                // "First" and "last" are by list index, so they are chronological only if each
                // group is already sorted by time; for a group of 5 the output is members 0 and 4,
                // and for a group of 1 it is just member 0.
                selected.Add(groups[gi][0]);
                objectCount++;
                if (groups[gi].Count > 1)
                {
                    selected.Add(groups[gi][groups[gi].Count - 1]);
                    objectCount++;
                }

                result.Add(selected);
            }
        }

        bool hasObjects = objectCount > 0;
        // If every group was null or empty, groups keeps its original value and false is returned.
        if (objectCount > 0)
        {
            groups = result;
        }
        return hasObjects;
    }

    // Отдаёт FPL с наименьшей дистанцией, а также хронологически первый и последний объекты
    // кучки, если они достаточно удалены по времени. А также содержит объекты, которые будут разделять
    // временные интервалы для предыдущих объектов.
    // Если кучка состоит из одного объекта - отдаёт его
    public bool SelectRepresentatives(ref List<List<FramePartLink>> groups)
    {
        // Returns false without touching groups when the list is null or has no groups; otherwise
        // groups is replaced only if at least one object was selected.
        if (groups == null || groups.Count == 0)
        {
            return false;
        }
        List<List<FramePartLink>> result = new List<List<FramePartLink>>();
        int groupCount = groups.Count;
        int objectCount = 0;
        for (int gi = 0; gi < groupCount; gi++)
        {
            if (groups[gi] != null && groups[gi].Count > 0)
            {
                List<FramePartLink> members = groups[gi];
                double minDistance = members.Min(x => x.ColorDistance);
                // On equal distances, First picks the earliest such member by index.
                FramePartLink best = members.First(x => x.ColorDistance.Equals(minDistance));
                List<FramePartLink> selected = new List<FramePartLink>();
                selected.Add(best);
                objectCount++;
                if (members.Count > 1)
                {
                    int lastIndex = members.Count - 1;
                    FramePartLink first = members[0];
                    FramePartLink last = members[lastIndex];
                    // Добавляем хронологически первый и последний объекты только если кучка длится дольше минимального интервала
                    if (last.timestmp - first.timestmp > GroupingConstants.MinRepresentativeInterval)
                    {
                        // Если первый объект не первый по расстоянию - то добавим его, тем самым застолбив
                        // интересный объект
                        if ((first.timestmp - best.timestmp).Duration() >= GroupingConstants.MinRepresentativeInterval)
                        {
                            selected.Add(first);
                            objectCount++;
                        }
                        // А теперь последний
                        if ((last.timestmp - best.timestmp).Duration() >= GroupingConstants.MinRepresentativeInterval)
                        {
                            selected.Add(last);
                            objectCount++;
                        }
                        // Разделим объекты наименьшим с интересом
                        DateTime lastTime = first.timestmp;
                        // Picks middle members greedily in index order. Each must be at least one
                        // interval away from the previous pick (initially first), from first, last
                        // and best. For example, with an interval of 10 s, times 0, 4, 12, 25, 30
                        // and best at 12: first (12 s from best) and last (18 s) are added, 4 is
                        // too close to first, 12 is best, and 25 is too close to last.
                        for (int ci = 1; ci < lastIndex; ci++)
                        {
                            if (members[ci] == best)
                            {
                                continue;
                            }

                            DateTime time = members[ci].timestmp;
                            if ((time - lastTime).Duration() < GroupingConstants.MinRepresentativeInterval)
                            {
                                continue;
                            }
                            // Объекты, надо выбрать такие, которые не касаются временем ни первого, ни последнего объекта
                            if ((time - first.timestmp).Duration() < GroupingConstants.MinRepresentativeInterval)
                            {
                                continue;
                            }
                            if ((time - last.timestmp).Duration() < GroupingConstants.MinRepresentativeInterval)
                            {
                                continue;
                            }
                            if ((time - best.timestmp).Duration() < GroupingConstants.MinRepresentativeInterval)
                            {
                                continue;
                            }
                            selected.Add(members[ci]);
                            objectCount++;
                            lastTime = time;
                        }
                    }
                }

                // Sorting by ascending ColorDistance puts best at index 0 of each selected group,
                // although List.Sort may reorder members with equal distances.
                selected.Sort((l1, l2) => l1.ColorDistance.CompareTo(l2.ColorDistance));
                result.Add(selected);
            }
        }

        bool hasObjects = objectCount > 0;
        if (objectCount > 0)
        {
            groups = result;
        }
        return hasObjects;
    }

    /// <summary>
    /// Compares every pair within each group, so a group with ids A, A, A yields pairs (0,1),
    /// (0,2), (1,2) and adds 3. Each pair is logged. Null groups are skipped, and a null list gives
    /// 0.
    /// </summary>
    public static int CountDuplicateIds(List<List<FramePartLink>> groups)
    {
        if (groups == null)
        {
            return 0;
        }
        int duplicates = 0;
        for (int groupCount = groups.Count, gi = 0; gi < groupCount; gi++)
        {
            List<FramePartLink> group = groups[gi];
            if (group != null)
            {
                for (int count = group.Count, pi = 0; pi < count - 1; pi++)
                {
                    FramePartLink item = group[pi];
                    for (int ti = pi + 1; ti < count; ti++)
                    {
                        if (groups[gi][ti].id == item.id)
                        {
                            duplicates++;
                            ErrorLogger.Log(String.Format("Группа {0} содержит одинаковые объекты {1} и {2}.", gi, pi, ti));
                        }
                    }
                }
            }
        }
        return duplicates;
    }

    /// <summary>
    /// Read only by GroupFrameParts; when false, the time-gap stage is skipped entirely.
    /// </summary>
    private bool _splitByTime = true;

    // По умолчанию TRUE
    public bool SplitByTime
    {
        get { return _splitByTime; }
        set { _splitByTime = value; }
    }

    /// <summary>
    /// When false, GroupFrameParts skips the subgroup and chaining stage.
    /// </summary>
    private bool _splitByPosition = true;

    // По умолчанию TRUE
    public bool SplitByPosition
    {
        get { return _splitByPosition; }
        set { _splitByPosition = value; }
    }

    /// <summary>
    /// Produces one timestamp per member, in member order, parallel to the list it was built from.
    /// </summary>
    private static List<DateTime> GetTimestamps(List<FramePartLink> frameParts)
    {
        return frameParts.Select(x => x.timestmp).ToList();
    }

    /// <summary>
    /// Converts each member's position with FrameGroupHelper.ToPoint. The result keeps the same
    /// nesting and order as ss.
    /// </summary>
    private static List<List<System.Windows.Point>> GetPositions(List<List<FramePartLink>> ss)
    {
        if (ss == null)
            return null;
        List<List<System.Windows.Point>> pn = new List<List<System.Windows.Point>>();
        for (int i = ss.Count, ci = 0; ci < i; ci++)
        {
            List<System.Windows.Point> pt = ss[ci].Select(x => FrameGroupHelper.ToPoint(x.position)).ToList();
            pn.Add(pt);
        }
        return pn;
    }

    /// <summary>
    /// Takes only each subgroup's first element, so every subgroup must be non-empty; an empty one
    /// throws here, which GroupFrameParts turns into a false return.
    /// </summary>
    private static List<DateTime> GetTimestamps(List<List<FramePartLink>> groups)
    {
        return groups.Select(x => x[0].timestmp).ToList();
    }
}
