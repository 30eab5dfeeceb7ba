/*
 * Sends a generated scheduled report by mail. It looks up the analyst's name by id and builds the
 * MIME content from the report with that name. It then wraps the content in a message using the
 * configured mail info and sends it through the email service chosen by the SMTP server address.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Gardalor.ScheduledReports;

internal class MailScheduledReportSender : IScheduledReportSender<MailScheduledReportSettingsForSend>
{
    private readonly EmailServicesProvider _emailServicesProvider;

    public MailScheduledReportSender(EmailServicesProvider emailServicesProvider)
    {
        _emailServicesProvider = emailServicesProvider;
    }

    public async Task SendAsync(IScheduledReportResult report, MailScheduledReportSettingsForSend settingsForSend, CancellationToken token)
    {
        string str;
        Guid guid = settingsForSend.AnalystId;
        Dictionary<Guid, string> dictionary = AnalystNameLookup.GetNames(AnalystSource.GetAnalysts());
        if (!dictionary.ContainsKey(guid))
        {
            LoggerFactory.LogError($"4531F2A1-2217-4B64-AF03-E1D0711B88AF, Getting name of analytic with id {guid} was failed");
        }
        // A missing analyst is logged but does not stop the send; the name becomes empty, so
        // attachment file names then start with an underscore.
        str = (dictionary.ContainsKey(guid) ? dictionary[guid] : string.Empty);
        // A new builder is created for each send because it keeps the per-call file-name prefix in
        // an instance field.
        ReportContentBuilder reportContentBuilder = new ReportContentBuilder();
        MimeMessage mimeMessage = MailMessageFactory.CreateMessage(reportContentBuilder.GetReportContent(report, str), settingsForSend.MailInfo);
        await _emailServicesProvider.GetService(settingsForSend.SmtpServer.ServerAdress).SendAsync(mimeMessage, settingsForSend.SmtpServer, token);
    }
}
