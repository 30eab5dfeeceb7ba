/*
 * Search step that turns interactive search parameters into a cross-camera tracking process
 * request for the server. Session id, auth info, parameters and archive type are passed through
 * unchanged.
 */
using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.NewArchive;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Analysis.CrossCameraTracking;



// ReSharper disable once CheckNamespace
public class CrossCameraTrackingSearchStep : SearchStepBase
{
    public CrossCameraTrackingSearchStep(InteractiveSearchParams pars, Guid reqId) : base(pars, reqId)
    {
	}


	protected override ServerRequest CreateServerRequest(string sessionId, InteractiveSearchParams prms, AuthInfo ai, ArchiveTypes type)
	{
		var request = new CrossCameraTrackingProcessStepRequest(sessionId, ai, prms, type);
		return request;
	}
}
