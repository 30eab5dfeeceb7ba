/*
 * Exposes a chart title, pie slices and a legend list for binding. The constructor turns a
 * dictionary of counts keyed by T into string-labelled slices, using each enum key's localized
 * description as the label. The legend list is stored as given and is not derived from that
 * dictionary, so the two can disagree.
 */
using GUISDK.Helpers;
using System.Collections.Generic;

namespace FaceRecognition.Client.Report.VisitorReport
{
    internal class PieChartWithLegendVm<T> : BaseViewModel
        where T : System.IConvertible
    {
        public PieChartWithLegendVm(
            string title,
            Dictionary<T, int> valuesDictionary,
            List<PieChartLegendItemInfo> legendItems)
        {
            Title = title;
            CreateValuesForPieChart(valuesDictionary);
            LegendItems = legendItems;
        }

        public string Title
        {
            get => NotifyPropertyGet(() => Title);
            set => NotifyPropertySet(() => Title, value);
        }

        public List<KeyValuePair<string, int>> PieSeriesItems
        {
            get => NotifyPropertyGet(() => PieSeriesItems);
            set => NotifyPropertySet(() => PieSeriesItems, value);
        }

        public List<PieChartLegendItemInfo> LegendItems
        {
            get => NotifyPropertyGet(() => LegendItems);
            set => NotifyPropertySet(() => LegendItems, value);
        }

        /// <summary>
        /// Slices follow the dictionary's enumeration order, and PieSeriesItems is replaced with a
        /// new list rather than edited in place.
        /// </summary>
        private void CreateValuesForPieChart(Dictionary<T, int> sourceData)
        {
            var result = new List<KeyValuePair<string, int>>();

            foreach (var pair in sourceData)
            {
                // Keys that are not enums are dropped silently, so a T such as int yields an empty
                // chart even though int satisfies the IConvertible constraint.
                if (pair.Key is System.Enum enumObject)
                {
                    var title = enumObject.GetLocalizedDescription();
                    var value = pair.Value;
                    result.Add(new KeyValuePair<string, int>(title, value));
                }
            }

            PieSeriesItems = result;
        }
    }
}
