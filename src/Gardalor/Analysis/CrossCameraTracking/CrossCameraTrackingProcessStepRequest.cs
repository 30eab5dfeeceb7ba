using System;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.NewArchive;

namespace Gardalor.Analysis.CrossCameraTracking
{
	/// <summary>
	/// One step of a cross-camera tracking session (SessionId): a search through the archive (ArchiveType) of the
	/// channels its SearchParams name.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class CrossCameraTrackingProcessStepRequest : ServerRequest
	{
		public CrossCameraTrackingProcessStepRequest(string sessionId, AuthInfo authInfo, InteractiveSearchParams searchParams, ArchiveTypes archiveType)
			: base((ServerUrls)null, authInfo)
		{
			SessionId = sessionId;
			SearchParams = searchParams;
			ArchiveType = archiveType;
		}

		public string SessionId { get; private set; }

		public InteractiveSearchParams SearchParams { get; private set; }

		public ArchiveTypes ArchiveType { get; private set; }
	}
}
