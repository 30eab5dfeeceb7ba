/*
 * Describes one selectable kind of plot and builds its data. For each logging session it runs the
 * records through the given filters in order, keeps the records that yield a value for this plot
 * type, and turns each into a point of local record time against that value. Each session with at
 * least one point becomes its own PlotPart of the returned Plot, so every session stays a separate
 * run.
 */
using System.Collections.Generic;
using System.Linq;
using GUISDK.Helpers;
using LogPackUtil.Logalizer.Common;
using LogPackUtil.Logalizer.Common.Enums;
using LogPackUtil.Logalizer.Common.Interfaces;
using LogPackUtil.Logalizer.Common.LogRecords;
using LogPackUtil.Logalizer.GUI.DrawingPlots;
using OxyPlot;
using PlotType = LogPackUtil.Logalizer.Common.Enums.PlotType;
using OxyPlot.Axes;

namespace LogPackUtil.Logalizer.GUI.InfoObjects
{
    using LocalizationHelper = LogPackUtil.Logalizer.Common.LocalizationHelper;

    /// <inheritdoc />
    /// <summary>
    /// Provides data bindings for PlotInfo.
    /// </summary>
    internal class PlotInfoVm : BaseViewModel
    {
        #region Bindable Properties

        public PlotType PlotType { get; }

        public string Description { get; }

        public bool IsChecked
        {
            get { return NotifyPropertyGet(() => IsChecked); }
            set { NotifyPropertySet(() => IsChecked, value); }
        }

        #endregion Bindable Properties

        /// <summary>
        /// Creates PlotInfo
        /// </summary>
        public PlotInfoVm(PlotType plotType)
        {
            // The description is looked up from the plot type once here; IsChecked is left unset.
            Description = LocalizationHelper.GetDescription(plotType);
            PlotType = plotType;
        }

        public PlotInfoVm(bool isChecked, PlotType plotType)
        {
            Description = LocalizationHelper.GetDescription(plotType);
            IsChecked = isChecked;
            PlotType = plotType;
        }

        public Plot GetPlot(IEnumerable<AppLoggingSession> appSessions, List<IFilter> filters)
        {
            var plot = new Plot(Description);
            
            foreach (var session in appSessions)
            {
                var plotPointsForAppSession = new List<DataPoint>();

                foreach (var record in GetFilteredRecords(session.Records, filters))
                {
                    double value;
                    // Records that hold no value for this plot type contribute no point.
                    if (record.TryGetValue(PlotType, out value))
                    {
                        var time = DateTimeAxis.ToDouble(record.RecordTimeLocal);
                        plotPointsForAppSession.Add(new DataPoint(time, value));
                    }
                }

                // Empty sessions add no part, which keeps every PlotPart non-empty as its Min and
                // Max queries require.
                if (plotPointsForAppSession.Any())
                {
                    var plotPart = new PlotPart();
                    plotPart.AddRange(plotPointsForAppSession);
                    plot.Add(plotPart);
                }
            }
            
            return plot;
        }

        private List<LogRecord> GetFilteredRecords(IReadOnlyCollection<LogRecord> records, IEnumerable<IFilter> filters)
        {
            // non-destructive iter -- use returned result, not input records!
            var result = records.ToList();
            foreach (var filter in filters)
            {
                // Each filter receives the previous filter's output; with an empty filter list the
                // copied records come back unchanged.
                result = filter.GetFilteredLogRecords(result);
            }
            
            return result;
        }
    }
}
