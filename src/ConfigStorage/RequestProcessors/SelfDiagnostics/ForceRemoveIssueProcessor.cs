/*
 * Removes one self-diagnostics issue at a client's request, whatever state the issue is in. The
 * request's issue model is converted back to an IssueState. Only its Id, ServerId and CameraId go
 * to RemoveIssue to pick the entry.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.SelfDiagnostics;

namespace ConfigStorage.RequestProcessors.SelfDiagnostics
{
    [RequestProcessorRegInfo(NeedLicense = true, NeedConfig = true, NeedAuth = true, NeedSameVersion = false)]
    internal class ForceRemoveIssueProcessor : RequestProcessor<SelfDiagnosticsForceRemoveIssueRequest>
    {
        private readonly ISelfDiagnostics _selfDiagnostics;
        public ForceRemoveIssueProcessor(ISelfDiagnostics selfDiagnostics)
        {
            _selfDiagnostics = selfDiagnostics;
        }

        public override string ToString()
        {
            return "ForceRemoveIssueProcessor";
        }

        protected override void ProcessRequestInternal(SelfDiagnosticsForceRemoveIssueRequest request)
        {
            // A request that carries no issue is ignored without error.
            if (request.SelfDiagnosticsIssue == null)
            {
                return;
            }
            var issueState = request.SelfDiagnosticsIssue.ToIssueState();
            _selfDiagnostics.RemoveIssue(issueState.Id, issueState.ServerId, issueState.CameraId);
        }
    }
}
