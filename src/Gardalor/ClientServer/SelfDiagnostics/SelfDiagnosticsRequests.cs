using System;
using System.Collections.Generic;
using Gardalor.SelfDiagnostics.Issues;

namespace Gardalor.ClientServer.SelfDiagnostics
{
	/// <summary>
	/// The server's self-diagnostics as its request processors take it: the issues standing now (GetIssuesProcessor,
	/// the "getissues" command) and an issue an operator removes by hand (ForceRemoveIssueProcessor).
	/// </summary>
	public interface ISelfDiagnostics
	{
		IEnumerable<IssueState> GetIssues();

		void RemoveIssue(IssueCode id, Guid serverId, Guid cameraId);
	}

	/// <summary>An issue as it is sent to a client (GetIssuesProcessor) and back (ForceRemoveIssueProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class SelfDiagnosticsIssue
	{
		public IssueCode Id { get; set; }

		public Guid ServerId { get; set; }

		public Guid CameraId { get; set; }

		public IssueState ToIssueState()
		{
			return new IssueState(Id) { ServerId = ServerId, CameraId = CameraId };
		}
	}

	/// <summary>Asks for the issues the server's self-diagnostics holds now (GetIssuesProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class SelfDiagnosticsGetIssuesRequest : ServerRequest
	{
		public SelfDiagnosticsGetIssuesRequest(ServerUrls serverUrls, AuthInfo authInfo)
			: base(serverUrls, authInfo)
		{
		}
	}

	/// <summary>Removes one issue from the server's self-diagnostics (ForceRemoveIssueProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class SelfDiagnosticsForceRemoveIssueRequest : ServerRequest
	{
		public SelfDiagnosticsForceRemoveIssueRequest(ServerUrls serverUrls, AuthInfo authInfo, SelfDiagnosticsIssue selfDiagnosticsIssue)
			: base(serverUrls, authInfo)
		{
			SelfDiagnosticsIssue = selfDiagnosticsIssue;
		}

		public SelfDiagnosticsIssue SelfDiagnosticsIssue { get; private set; }
	}
}
