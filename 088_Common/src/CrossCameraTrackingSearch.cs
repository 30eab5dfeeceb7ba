/*
 * An interactive search that inherits everything from InteractiveSearchRequestBase except the
 * cross-camera step, which it sends as a CrossCameraTrackingProcessStepRequest.
 */
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.NewArchive;

internal class CrossCameraTrackingSearch : InteractiveSearchRequestBase
{
	public CrossCameraTrackingSearch(InteractiveSearchParams searchParams, SecServer server) : base(
		searchParams, server)
	{
	}

	protected override Gardalor.ClientServer.ServerRequest BuildCrossCameraRequest(
		Gardalor.ClientServer.ServerUrls urls,
		InteractiveSearchParams searchParams, Gardalor.AuthInfo authInfo, ArchiveTypes archiveTypes)
	{
		return new
			Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingProcessStepRequest(
				urls, authInfo, searchParams, archiveTypes);
	}
}
