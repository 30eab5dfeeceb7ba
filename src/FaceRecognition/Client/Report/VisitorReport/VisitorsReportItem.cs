/*
 * Immutable row for one report interval holding its plot time, its label text and its visitor
 * counts, with the non-unique count derived at construction.
 */
using System;

namespace FaceRecognition.Client.Report.VisitorReport
{
    internal class VisitorsReportItem
    {
        public VisitorsReportItem(DateTime plotTime, int visitorsCount, int uniqueVisitorsCount, string intervalString)
        {
            PlotTime = plotTime;
            TotalVisitorsCount = visitorsCount;
            // For example, 10 visitors of whom 4 are unique gives 6.
            VisitorsCountWithoutUnique = visitorsCount - uniqueVisitorsCount;
            UniqueVisitorsCount = uniqueVisitorsCount;
            Info = intervalString;
        }

        public int TotalVisitorsCount { get; }

        public int VisitorsCountWithoutUnique { get; }

        public int UniqueVisitorsCount { get; }

        public string Info { get; }

        public DateTime PlotTime { get; }
    }
}
