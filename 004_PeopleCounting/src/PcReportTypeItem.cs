/*
 * Wraps a report type value with display text, which ToString returns so list controls show that
 * text.
 */
using System;

public class PcReportTypeItem
{
    public String Text { get; set; }
    public PeopleCounting.Client.GUI.Report.PcReportType Value { get; set; }
    public override String ToString()
    {
        return Text;
    }
}
