/*
 * Drives people counting for one channel. Each ProcessFrame runs the line-crossing analysis, turns
 * the per-frame in/out increments into events and runtime transactions, and optionally passes them
 * to the CSV logger. Running totals are seeded once from persisted counts before the first
 * increment is added. After each frame, cumulative totals go to CounterRuntime, and a summary
 * event is raised whenever the wall-clock window has elapsed.
 */
using System;
using Gardalor;
using Gardalor.Action_;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Alrelin.ZalraRo;
using System.Windows;

public class PeopleCountingProcessor : IDisposable
{
    public event GenerateEventDelegate GenerateEvent;
    
    /// <summary>
    /// Cumulative totals, replaced by persisted counts on the first SetPcCounterData.
    /// </summary>
    private long m_In;
    private long m_Out;
    /// <summary>
    /// Set once persisted counts are loaded. It keeps later calls from overwriting the accumulated
    /// totals.
    /// </summary>
    private bool m_isBackgroundRestored;
    /// <summary>
    /// Start of the current summary window, in UTC wall-clock time.
    /// </summary>
    private DateTime m_firstTime;
    
    private readonly PcDataSource       m_pcData;
    private readonly LineCrossingAnalyzer   m_pcOperator;
    private readonly Guid         m_alertID;
    private readonly ChannelSettings    m_settings;
    private PeopleCountingCsvLogger m_peopleCounterTransaction;

    public PeopleCountingProcessor(ChannelSettings settings, PcDataSource pcData)
    {
        // settings.Alerts must contain at least one entry.
        var alertSetting = settings.Alerts[0];

        m_settings = settings;
        m_pcOperator = new LineCrossingAnalyzer(alertSetting);
        m_pcData = pcData;
        m_firstTime = DateTime.UtcNow;
        m_isBackgroundRestored = false;
        m_In = m_Out = 0;
        m_alertID = pcData.GetChannelID();
    }

    public void ProcessFrame(ImageData srcImage, MotionMap motionMask, BackgroundImage background)
    {
        DateTime curTimeStamp = srcImage.Timestamp;

        PcOperatorOutput output = m_pcOperator.Analyze(srcImage, motionMask, background, curTimeStamp);
        //Send events
        SendEvent(output.NumOfVisitorsIn, output.NumOfvisitorsOut);
        // Optional logger, attached through SetCsvLogger.
        if (m_peopleCounterTransaction != null)  
            m_peopleCounterTransaction.Record(output.NumOfVisitorsIn, output.NumOfvisitorsOut, m_alertID, srcImage.Timestamp);
    }

    private void SendEvent(long inAdd, long outAdd)
    {
        //Do not generate alert if there is NO data to display
        if (!(inAdd == 0 && outAdd == 0)) 
        {
            var realTimeEvent = new PeopleCountingEventRealTimeEvent();
            
            // Restored counts are loaded before this frame's increments are added to the totals.
            SetPcCounterData();
            m_In += inAdd;
            realTimeEvent.InCount = inAdd;
            m_Out += outAdd;
            realTimeEvent.OutCount = outAdd;
            
            if (GenerateEvent != null)
                GenerateEvent(realTimeEvent, false);
        }

        // SEND the SIGNAL TO Alerting to change Window
        var updateWindowType = new NewFrameProcessedEvent(true);
        GenerateEvent(updateWindowType, false);
        
        var frameProcessedEvent = new NewFrameProcessedEvent(false); 
        GenerateEvent(frameProcessedEvent, false);
        // Ensures totals are restored even on frames with no crossings, before the cumulative
        // values are published.
        SetPcCounterData();
        CounterRuntime.Instance.GeneratePCTransaction(new CounterNode { Channel = m_pcData.GetChannelID(), In = m_In, Out = m_Out });
        CounterRuntime.Instance.FireTransaction(false);
        IsNewWindow(); 
    }
    private void IsNewWindow()
    {
        DateTime endTime = DateTime.UtcNow;

        // Restoration has already happened by this point, so a summary fires on the first frame at
        // least EventInterval after m_firstTime. Example: with a one-minute interval, frames
        // within that minute return here.
        if (m_isBackgroundRestored && endTime < m_firstTime + ProcessingConfig.EventInterval)
            return;

        SetPcCounterData();

        var detectionEvent = new PeopleCountingEvent
                {
                    AlertID = m_alertID ,
                    FirstTime = m_firstTime,
                    EndTime = endTime,
                    InCount = m_In,
                    OutCount = m_Out
                };

        // The next window starts where this one ended. The event carries cumulative totals, not
        // per-window counts.
        m_firstTime = endTime;
        if(GenerateEvent != null)
            GenerateEvent(detectionEvent, false);
    }
    private void SetPcCounterData()
    {
        if (m_isBackgroundRestored)
            return;
        
        var peopelCountingData = new PersistedCounts(m_pcData);
        m_In = peopelCountingData.GetInCount();
        m_Out = peopelCountingData.GetOutCount(); // get alert state parameters

        m_isBackgroundRestored = true;
    }

    public void Dispose()
    {
        CounterRuntime.Instance.FireTransaction(true); 
    }

    /// <summary>
    /// Only GetChannelSettings is answered; other commands and non-Command objects return null.
    /// </summary>
    public object HandleCommand(object obj)
    {
        var cmd = obj as Command;
        if (cmd == null)
            return null;
        switch (cmd.Type)
        {
            case CommandType.GetChannelSettings: 
                return m_settings;
        }
        return null;
    }

    public void SetCsvLogger(PeopleCountingCsvLogger pcTransactrionExport)
    {
        m_peopleCounterTransaction = pcTransactrionExport;
    }
}
