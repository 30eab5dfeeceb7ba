/*
 * Answers a client command with the current self-diagnostics issue states, each converted to a DTO
 * and serialized as indented JSON.
 */
using System.Linq;
using Gardalor.Config;
using Gardalor.SelfDiagnostics;

internal class SelfDiagnosticsReportProcessor : ClientCommandProcessorBase
{
    readonly SelfDiagnostics2 _selfDiagnostics;
    public SelfDiagnosticsReportProcessor(ICommonConfigReader commonConfigReader, SelfDiagnostics2 selfDiagnostics)
        :base(commonConfigReader)
    {
        _selfDiagnostics = selfDiagnostics;
    }

    /// <summary>
    /// The request is not read, and the result is a JSON string rather than an object.
    /// </summary>
    protected override object ExecuteCommand(IChannelCommandHost request)
    {
        return Newtonsoft.Json.JsonConvert.SerializeObject(
            _selfDiagnostics.GetCurrentIssuesStates()
            .Select(issueState => SelfDiagnosticsIssueConverter.ToDto(issueState))
            .ToList(),
            Newtonsoft.Json.Formatting.Indented);
    }
}
