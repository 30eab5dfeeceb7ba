using System.Threading;
using System.Threading.Tasks;

namespace Gardalor.ScheduledReports
{
    /// <summary>
    /// An analyst that makes scheduled reports (the server's scheduled reports collect them from the channels'
    /// analysts): the report types it makes, and the report for the given settings.
    /// </summary>
    public interface IScheduledReportGenerator
    {
        IScheduledReportCapability Capability { get; }

        Task<IScheduledReportResult> GenerateReportAsync(IScheduledReportSettings reportSettings, CancellationToken token);
    }
}
