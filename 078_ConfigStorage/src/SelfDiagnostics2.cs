using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer.SelfDiagnostics;
using Gardalor.SelfDiagnostics.Issues;

/// <summary>
/// The issues of the server's self-diagnostics, one per issue code, server and camera (registered by
/// ConfigStorageModule as ISelfDiagnostics; SelfDiagnosticsReportProcessor takes it by this name). An issue raised
/// (ISelfDiagnosticsEditor.AddIssue: SelfDiagnosticsActionProcessor) stands until it is removed; each issue added is
/// handed to <see cref="IssueAdded"/> (090's SelfDiagnostics passes it on to the bot's MessengerChannelsMonitor).
/// </summary>
public class SelfDiagnostics2 : ISelfDiagnostics, ISelfDiagnosticsEditor
{
	private readonly List<IssueState> _issues = new List<IssueState>();

	public event Action<IssueState> IssueAdded;

	public IEnumerable<IssueState> GetIssues()
	{
		lock (_issues)
			return _issues.ToList();
	}

	public IEnumerable<IssueState> GetCurrentIssuesStates()
	{
		return GetIssues();
	}

	public void RemoveIssue(IssueCode id, Guid serverId, Guid cameraId)
	{
		lock (_issues)
			_issues.RemoveAll(i => i.Id == id && i.ServerId == serverId && i.CameraId == cameraId);
	}

	public void AddIssue(IssueState issue)
	{
		lock (_issues)
		{
			_issues.RemoveAll(i => i.Id == issue.Id && i.ServerId == issue.ServerId && i.CameraId == issue.CameraId);
			_issues.Add(issue);
		}
		IssueAdded?.Invoke(issue);
	}

	public void RemoveIssue(IssueState issue)
	{
		RemoveIssue(issue.Id, issue.ServerId, issue.CameraId);
	}
}

namespace Gardalor.SelfDiagnostics.Issues
{
	/// <summary>An issue the self-diagnostics holds: its code and the server and camera it stands for.</summary>
	public class IssueState
	{
		public IssueState(IssueCode id)
		{
			Id = id;
		}

		public IssueCode Id { get; private set; }

		public Guid ServerId { get; set; }

		public Guid CameraId { get; set; }

		/// <summary>Who raised the issue (SelfDiagnosticsActionProcessor: "HttpApi").</summary>
		public string Target { get; set; }

		/// <summary>What the issue is about, as its message names it (a load: the percentage).</summary>
		public string Context { get; set; }

		/// <summary>Where the issue stands: raised, or done when it is removed.</summary>
		public IssueStatus TargetState { get; set; }
	}

	/// <summary>Where an issue stands (SelfDiagnosticsActionProcessor removes an issue as Done).</summary>
	public enum IssueStatus
	{
		Active,
		Done
	}

	/// <summary>The self-diagnostics as the code that raises and clears issues takes it (SelfDiagnosticsActionProcessor).</summary>
	public interface ISelfDiagnosticsEditor
	{
		void AddIssue(IssueState issue);

		void RemoveIssue(IssueState issue);
	}
}

namespace Gardalor.SelfDiagnostics
{
	/// <summary>An issue between the self-diagnostics' state and what is sent to clients.</summary>
	public static class SelfDiagnosticsIssueConverter
	{
		public static SelfDiagnosticsIssue ToDto(IssueState issueState)
		{
			return new SelfDiagnosticsIssue { Id = issueState.Id, ServerId = issueState.ServerId, CameraId = issueState.CameraId };
		}

		public static SelfDiagnosticsIssue ToModel(this IssueState issueState)
		{
			return ToDto(issueState);
		}
	}
}
