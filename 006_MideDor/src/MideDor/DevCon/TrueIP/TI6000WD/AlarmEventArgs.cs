using System;
using System.Xml.Linq;

/// <summary>The XML body of an Alarm message the TI-6000WD station sent (TrueIpIntercomClient.AlarmReceived).</summary>
internal class AlarmEventArgs : EventArgs
{
    public AlarmEventArgs(XDocument content)
    {
        Content = content;
    }

    public XDocument Content { get; }
}
