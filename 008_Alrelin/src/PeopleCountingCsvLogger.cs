/*
 * Buffers per-person crossing rows in memory and appends them to one CSV file per process run. A
 * single shared instance is created from the first ChannelSettings passed in; later arguments are
 * ignored. Record adds one row per counted entry or exit and flushes the buffer once frame
 * timestamps have moved more than ten seconds past the last flush. Record and the instance
 * creation share one lock.
 */
using System;
using System.IO;
using System.Text;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Config;

public class PeopleCountingCsvLogger
{
    private readonly bool m_TransactionExport;
    private DateTime m_lastExportTime;
    private readonly string m_PcTransactionFileFullPath;          
    private readonly StringBuilder m_PcTransactiondata; 
    private const char Delimiter = ';';      

    private static readonly TimeSpan TimeBetweenExport = new TimeSpan(0, 0, 0, 10);
    private static readonly object InstanceLock = new object();
    private static PeopleCountingCsvLogger _instance;

    public static string TransactionExportName = "PcTransactionExport";
    /// <summary>
    /// Double-checked locking: the settings on the first call decide whether export is enabled and
    /// where the file goes.
    /// </summary>
    public static PeopleCountingCsvLogger Instance(ChannelSettings channelSettings)
    {
        if (_instance == null)
        {
            lock (InstanceLock)
            {
                if (_instance == null)
                    _instance = new PeopleCountingCsvLogger(channelSettings);
            }    
        }
        return _instance;
    }

    private PeopleCountingCsvLogger(ChannelSettings channelSettings)
    {
        // With export off, the path and buffer stay null. Record returns before touching them.
        if (channelSettings == null || channelSettings.Alerts.Count == 0)
        {
            m_TransactionExport = false;
            return;
        }

        m_TransactionExport = true;

        var localFilename = channelSettings.Alerts[0].PathToSavedPCData;
        m_lastExportTime = DateTime.UtcNow;

        if (!Directory.Exists(localFilename))
            Directory.CreateDirectory(localFilename);

        // The name embeds the local start time as day-month-year, '#', then hour-minute-second, so
        // each run starts a new file.
        m_PcTransactionFileFullPath = Path.Combine(localFilename, "PeopleCounting" + (string.Format("{0:ddMMyyyy#HH-mm-ss}", m_lastExportTime.ToLocalTime()) + ".csv"));
        m_PcTransactiondata = new StringBuilder();
        // Check whether file exists, if it doesn't we
        // create a new one
        if (!File.Exists(m_PcTransactionFileFullPath))
        {
            try
            {
                // Writes the header only when the file is new.
                using (StreamWriter csv = new StreamWriter(m_PcTransactionFileFullPath, true, Encoding.UTF8))
                {
                    csv.WriteLine("Channel; TimeStamp; In; Out;");
                    csv.Close();
                }
            }
            catch (IOException)
            { }
        }          
    }
    public void Record(long numOfIn, long numOfOut, Guid AlertID, DateTime timestamp)
    {
        if (!m_TransactionExport)
            return;
      
        lock (InstanceLock)
        {
            if (numOfIn != 0 || numOfOut != 0)
                UpdatePCTransactionStateChanges(numOfIn, numOfOut, AlertID, timestamp);

            // m_lastExportTime starts at construction time in UTC, but is then set from frame
            // timestamps. Rows stay buffered until some later call crosses the interval.
            if (timestamp - m_lastExportTime > TimeBetweenExport)
            {
                WritePCTransactionStatetoCSV();
                m_lastExportTime = timestamp;
            }
        }
    }

    private void WritePCTransactionStatetoCSV()
    {
        // Append to CSV
        try
        {
            using (StreamWriter csv = new StreamWriter(m_PcTransactionFileFullPath, true, Encoding.UTF8))
            {
                csv.Write(m_PcTransactiondata.ToString());
                csv.Close();
                // Clear runs only after a successful write. On IOException the rows stay buffered
                // and are retried at the next flush.
                m_PcTransactiondata.Clear();
            }
        }
        catch (IOException)
        { }
    }

    private void UpdatePCTransactionStateChanges(long numOfIn, long numOfOut, Guid AlertID, DateTime timestamp)
    {
        var ChannelName = GetChannelName(AlertID);

        // One row per person. Example: numOfIn 2 and numOfOut 1 give two "name;time;1;0;" rows and
        // one "name;time;0;1;" row.
        for (int i = 0; i < numOfIn; i++)
        {
            m_PcTransactiondata.Append(ChannelName);
            m_PcTransactiondata.Append(Delimiter);
            m_PcTransactiondata.Append(timestamp.ToString("dd'/'MM'/'yyyy HH:mm:ss"));
            m_PcTransactiondata.Append(Delimiter);
            m_PcTransactiondata.Append("1");
            m_PcTransactiondata.Append(Delimiter);
            m_PcTransactiondata.Append("0");
            m_PcTransactiondata.Append(Delimiter);
            m_PcTransactiondata.Append(Environment.NewLine);
        }
        for (int i = 0; i < numOfOut; i++)
        {
            m_PcTransactiondata.Append(ChannelName);
            m_PcTransactiondata.Append(Delimiter);
            m_PcTransactiondata.Append(timestamp.ToString("dd'/'MM'/'yyyy HH:mm:ss"));
            m_PcTransactiondata.Append(Delimiter);
            m_PcTransactiondata.Append("0");
            m_PcTransactiondata.Append(Delimiter);
            m_PcTransactiondata.Append("1");
            m_PcTransactiondata.Append(Delimiter);
            m_PcTransactiondata.Append(Environment.NewLine);
        }
    }

    /// <summary>
    /// An unknown channel yields an empty name, leaving the first column blank.
    /// </summary>
    private string GetChannelName(Guid AlertID)
    {
        var channel = ConfigHolder.Config.ChannelsConfig.GetChannel(AlertID);
        if (channel == null)
            return "";
        return channel.Name;
    }
}
