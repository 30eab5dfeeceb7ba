/*
 * Passes the report settings held in the send settings to the injected generator, forwarding the
 * cancellation token unchanged, and returns the generator's result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.ScheduledReports;

internal sealed class ScheduledReportGenerationService
{
    private readonly IScheduledReportGenerator _generator;

    public ScheduledReportGenerationService(IScheduledReportGenerator generator)
    {
        _generator = generator;
    }

    public async Task<IScheduledReportResult> GenerateReportAsync(IScheduledReportSettingsForSend settings, CancellationToken token)
    {
        return await _generator.GenerateReportAsync(settings.ReportSettings, token);
    }
}
