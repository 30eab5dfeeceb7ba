/*
 * Streams the current self-diagnostics issues to a client as a single batch. The constructor
 * creates a one-slot DataQueue and assigns it to queueReader, which the streaming base reads from.
 * _PrepareDataForSending snapshots all issues, converts them to models, enqueues the list and sets
 * _workDone so that _WorkDone reports completion. _Initialize and _Release have nothing to do.
 */
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.SelfDiagnostics;
using Gardalor.SelfDiagnostics;
using CommonTools.DataQueue;

namespace ConfigStorage.RequestProcessors.SelfDiagnostics.ConfigStorage.RequestProcessors.ArchiveInfo
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedLicense = true, NeedAuth = true, NeedConfig = false, CanExecuteWhenIncorrectState = true)]
    class GetIssuesProcessor : StreamedRequestProcessor<SelfDiagnosticsGetIssuesRequest, List<SelfDiagnosticsIssue>>
    {
        private readonly ISelfDiagnostics _selfDiagnostics;
        private readonly DataQueue<List<SelfDiagnosticsIssue>> _queue;
        private bool _workDone;

        public GetIssuesProcessor(ISelfDiagnostics selfDiagnostics)
        {
            // A capacity of 1 fits the single list enqueued for each request.
            _queue = new DataQueue<List<SelfDiagnosticsIssue>>(1, false, false);
            _selfDiagnostics = selfDiagnostics;

            queueReader = _queue;
   
        }
        protected override void _Initialize(SelfDiagnosticsGetIssuesRequest request)
        {
        }

        protected override void _PrepareDataForSending(SelfDiagnosticsGetIssuesRequest request)
        {
            var data = _selfDiagnostics.GetIssues().Select(issueState => issueState.ToModel()).ToList();
            _queue.Enqueue(data);
            _workDone = true;
        }

        protected override bool _WorkDone => _workDone;

        protected override void _Release()
        {
        }
    }
}
