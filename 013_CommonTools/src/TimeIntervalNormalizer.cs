using System.Collections.Generic;
using System.Linq;
using Gardalor.Action_;
using Localization;
using Strings = Localization.Strings;
using System;

/// <summary>
/// Вспомогательный класс для работы отчетов с интервалами на графике
/// </summary>
public class TimeIntervalNormalizer
{
    /// <summary>
    /// Интервалы со временем начала в 00:00
    /// </summary>
    private readonly List<TimeInterval> intervals;

    public TimeIntervalNormalizer(List<TimeInterval> intervals)
    {
        this.intervals = intervals.ToList();
    }

    /// <summary>
    /// Получить нормализованный список интервалов
    /// (интервалы не пересекаются, отсортированы по не убыванию по времени начала)
    /// </summary>
    public List<TimeInterval> GetNormalizedIntervals()
    {
        var normalizedIntervals = new List<TimeInterval>();
        normalizedIntervals.AddRange(intervals.Select(i => new TimeInterval(i.TimeFrom, i.TimeTo)));
        
        CutIntervalsByDays(normalizedIntervals);

        normalizedIntervals = normalizedIntervals.OrderBy(i => i.TimeFrom).ToList();

        for (int i = 0; i < normalizedIntervals.Count; i++)
        {
            for (int j = i + 1; j < normalizedIntervals.Count; j++)
            {
                TimeInterval intervalCheck = normalizedIntervals[j];

                if (normalizedIntervals[i].IsIntersected(intervalCheck))
                {
                    var endTime = normalizedIntervals[i].TimeTo > intervalCheck.TimeTo
                        ? normalizedIntervals[i].TimeTo
                        : intervalCheck.TimeTo;
                    var startTime = normalizedIntervals[i].TimeFrom < intervalCheck.TimeFrom
                        ? normalizedIntervals[i].TimeFrom
                        : intervalCheck.TimeFrom;

                    normalizedIntervals[i] = new TimeInterval(startTime, endTime);

                    normalizedIntervals.Remove(intervalCheck);
                    j--;
                }
            }
        }

        return normalizedIntervals;
    }

    /// <summary>
    /// Разрезать интервал, если он проходит через сутки
    /// </summary>
    private static void CutIntervalsByDays(IList<TimeInterval> intervals)
    {
        for (int i = 0; i < intervals.Count; i++)
        {
            TimeInterval interval = intervals[i];
            if (interval.TimeFrom > interval.TimeTo)
            {
                intervals.Remove(interval);
                intervals.Insert(i, new TimeInterval(DateTime.MinValue, interval.TimeTo));
                intervals.Insert(++i, new TimeInterval(interval.TimeFrom, DateTime.MinValue.AddDays(1)));
            }
        }
    }

    /// <summary>
    /// Перевести интревалы в строку для вывода в отчеты
    /// </summary>
    public string GetFormattedIntervals()
    {
        IEnumerable<string> formattedIntervals = intervals
            .Select(interval => string.Format(Strings.Plugins.ShelfFullness.Report.FromTo,
                interval.TimeFrom.ToString("HH:mm:ss"), interval.TimeTo.ToString("HH:mm:ss")));

        return string.Join(", ", formattedIntervals);
    }

    /// <summary>The normalized intervals as the reports show them: "HH:mm-HH:mm", comma separated.</summary>
    public string GetFormatedString()
    {
        return string.Join(", ", GetNormalizedIntervals().Select(x => x.TimeFrom.ToString("HH:mm") + "-" + x.TimeTo.ToString("HH:mm")));
    }
}
