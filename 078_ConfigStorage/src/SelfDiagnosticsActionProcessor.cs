/*
 * Injects a test self-diagnostics issue chosen by the Problem string, then clears it after a fixed
 * delay. ExecuteCommand switches on Problem and adds an IssueState for the HttpApi target through
 * the editor interface. It then blocks the calling thread and removes an issue with the same code
 * and target and a TargetState of Done. Problem must be set before the command runs. Any other
 * value does nothing, and every path returns null.
 */
using Gardalor.Config;

using Gardalor.SelfDiagnostics.Issues;
using Gardalor.ClientServer.SelfDiagnostics;

internal class SelfDiagnosticsActionProcessor : ClientCommandProcessorBase
{
    private readonly ISelfDiagnosticsEditor _selfDiagnostics;

    public string Problem = string.Empty;

    public SelfDiagnosticsActionProcessor(ICommonConfigReader commonConfigReader, ISelfDiagnostics selfDiagnostics)
        : base(commonConfigReader)
    {
        // The cast throws InvalidCastException when the supplied instance does not implement
        // ISelfDiagnosticsEditor, so that case fails at construction rather than when a command
        // runs.
        _selfDiagnostics = (ISelfDiagnosticsEditor)selfDiagnostics;
    }
    protected override object ExecuteCommand(IChannelCommandHost context)
    {
        switch(Problem)
        {
            case "archive":
                _selfDiagnostics.AddIssue(new IssueState(IssueCode.Archive)
                {
                    Target = "HttpApi"
                });
                System.Threading.Thread.Sleep(1000);

                _selfDiagnostics.RemoveIssue(new IssueState(IssueCode.Archive)
                {
                    TargetState = IssueStatus.Done,
                    Target = "HttpApi"
                });
                break;
            case "highloadcpu":
                _selfDiagnostics.AddIssue(new IssueState(IssueCode.HighLoadCpu)
                {
                    Target = "HttpApi",
                    Context = (90).ToString()
                });
                // This issue stays raised for about ten seconds, against one second for the
                // archive case. Context carries the number 90 as the string "90" in both the add
                // and the remove.
                System.Threading.Thread.Sleep(10000);

                _selfDiagnostics.RemoveIssue(new IssueState(IssueCode.HighLoadCpu)
                {
                    TargetState = IssueStatus.Done,
                    Target = "HttpApi",
                    Context = (90).ToString()
                });
                break;
            case "highloadmem":
                _selfDiagnostics.AddIssue(new IssueState(IssueCode.HighLoadMemory)
                {
                    Target = "HttpApi",
                    Context = (90).ToString()
                });
                System.Threading.Thread.Sleep(10000);

                _selfDiagnostics.RemoveIssue(new IssueState(IssueCode.HighLoadMemory)
                {
                    TargetState = IssueStatus.Done,
                    Target = "HttpApi",
                    Context = (90).ToString()
                });
                break;
        }
        return null;
    }
}
