/*
 * Cross-camera tracking search against one server that differs from its base only in the request
 * it sends, a CrossCameraTrackingProcessStepRequest.
 */
using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.NewArchive;

public class CrossCameraTrackingSearch : CrossCameraSearchBase
{
	public CrossCameraTrackingSearch(InteractiveSearchParams searchParams, SecServer server)
		: base(searchParams, server)
	{
	}

	protected override ServerRequest CreateProcessRequest(string _id,
	                                                      InteractiveSearchParams _searchParams,
	                                                      AuthInfo _authInfo,
	                                                      ArchiveTypes archiveType)
	{
		// Id, auth info, parameters and archive type are passed through unchanged; note that the
		// constructor takes auth info before parameters.
		CrossCameraTrackingProcessStepRequest request = new CrossCameraTrackingProcessStepRequest(_id,
		                                                           _authInfo,
		                                                           _searchParams, archiveType);
		return request;
	}
}
