/*
 * Holds one primary chart data set plus a list with one empty data set per requested channel, all
 * created in the constructor.
 */
using System.Collections.Generic;

internal class PeopleCountingReportData
{
    public ChartDataSet Primary;
    public List<ChartDataSet> Records;

    public PeopleCountingReportData(int particularChannelCount)
    {
        Primary = new ChartDataSet();
        Records = new List<ChartDataSet>();
        for (int i = 0; i < particularChannelCount; i++)
        {
            Records.Add(new ChartDataSet());
        }
    }
}
