/*
 * Groups the report settings and generation services that share one group id. ConcurrentBag lets
 * several threads add items without locking. The constructor starts both bags empty, but the
 * public setters let callers replace them.
 */
using System;
using System.Collections.Concurrent;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Data;
using Gardalor.Data.DataFilters;
using Gardalor.DataProviding;
using Gardalor.DataProviding.DataProcessors;
using Gardalor.NewArchive;
using Gardalor.ScheduledReports;
using Gardalor.Server.ComponentWork;
using ArchiveV3;
using CommonTools;
using MimeKit;
using MailMessage = MimeKit.MimeMessage;

internal class ScheduledReportBucket {
    private Guid _groupId;
    private ConcurrentBag<ScheduledReportGenerationService> _entries;
    /// <summary>
    /// The constructor fills both bags, so Reports and Entries are non-null unless a caller sets
    /// them to null.
    /// </summary>
    public ScheduledReportBucket(Guid groupId) {
        GroupId = groupId;
        Reports = new ConcurrentBag<IScheduledReportSettingsForSend>();
        Entries = new ConcurrentBag<ScheduledReportGenerationService>();
    }

    public Guid GroupId
    {
        get { return _groupId; }
        set { _groupId = value; }
    }

    public ConcurrentBag<IScheduledReportSettingsForSend> Reports { get; set; }

    public ConcurrentBag<ScheduledReportGenerationService> Entries
    {
        get { return _entries; }
        set { _entries = value; }
    }
}
