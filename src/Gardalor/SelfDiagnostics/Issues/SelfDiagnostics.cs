using System;
using Gardalor.SelfDiagnostics.Issues;

/// <summary>
/// The server's self-diagnostics as the bot's channel monitor watches it (<c>MessengerChannelsMonitor</c>): a view
/// over the server's one store (078's <c>SelfDiagnostics2</c>, registered as ISelfDiagnostics); an issue added there
/// is handed, as an <see cref="Issue"/> of its camera (else its server) named by its target, to every handler given
/// to <see cref="OnIssueAdd"/>.
/// </summary>
internal class SelfDiagnostics
{
    private event ScheduledAction IssueAdded;

    public SelfDiagnostics(SelfDiagnostics2 store)
    {
        store.IssueAdded += i => AddIssue(new Issue(i.Id, i.CameraId != Guid.Empty ? i.CameraId : i.ServerId, i.Target));
    }

    public void OnIssueAdd(ScheduledAction handler)
    {
        IssueAdded += handler;
    }

    public void OnIssueRemove(ScheduledAction handler)
    {
        IssueAdded -= handler;
    }

    public void AddIssue(Issue issue)
    {
        IssueAdded?.Invoke(issue);
    }
}

namespace Gardalor.SelfDiagnostics.Issues
{
    /// <summary>What is done with an issue the self-diagnostics reports.</summary>
    internal delegate void ScheduledAction(Issue issue);

    /// <summary>A problem of one source (a channel, a device) the self-diagnostics reports.</summary>
    internal class Issue
    {
        private readonly IssueCode _code;
        private readonly Guid _sourceId;
        private readonly string _sourceName;

        public Issue(IssueCode code, Guid sourceId, string sourceName)
        {
            _code = code;
            _sourceId = sourceId;
            _sourceName = sourceName;
        }

        public IssueCode GetCode() { return _code; }

        public Guid GetSourceId() { return _sourceId; }

        public string GetSourceName() { return _sourceName; }
    }
}
