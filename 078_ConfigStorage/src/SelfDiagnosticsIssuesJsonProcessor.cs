/*
 * Returns every issue currently held by self-diagnostics as an indented JSON array, with each
 * IssueState converted to its model first. When there are no issues the response is the string
 * "[]".
 */
using System.Linq;

using Gardalor.Config;

using Newtonsoft.Json;

using Gardalor.SelfDiagnostics;

internal class SelfDiagnosticsIssuesJsonProcessor : ClientCommandProcessor
{
    private readonly ISelfDiagnostics _selfDiagnostics;
    public SelfDiagnosticsIssuesJsonProcessor(ICommonConfigReader commonConfigReader, ISelfDiagnostics selfDiagnostics) 
        : base(commonConfigReader)
    {
        _selfDiagnostics = selfDiagnostics;
    }
    protected override object CreateResponse(ChannelContext context)
    {
        return JsonConvert.SerializeObject(_selfDiagnostics.GetIssues().Select(issueState => issueState.ToModel()).ToList(), Formatting.Indented);
    }
}
