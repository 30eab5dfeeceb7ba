/*
 * Handles a start request for cross-camera tracking by running one lookup of cross-camera links
 * and streaming the result back as a single queued object. The constructor builds the link finder
 * and a one-slot queue that it hands to the base class as the reader. _PrepareDataForSending
 * queries the archive service for links and puts an empty list in place of a null result. It then
 * enqueues that list and sets _workDone so that _WorkDone reports completion. Validation is
 * delegated to the injected validator.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis.Bricks;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Archiving;
using Gardalor.GeoBricks;
using CommonTools.DataQueue;
using IRequestValidator = Gardalor.ClientServer.RequestValidator;

namespace Gardalor.Analysis.CrossCameraTracking
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    class CrossCameraTrackingStartRequestProcessor :
        StreamedRequestProcessor<CrossCameraTrackingStartRequest, object>
    {
        private readonly IRequestValidator _requestValidator;
        private readonly CrossCameraStartLinkFinder _crossCameraTrackingObjectFinder;
		private readonly DataQueue<object> _queue;
		private bool _workDone;

        public CrossCameraTrackingStartRequestProcessor(IRequestValidator requestValidator, ClientNetworkSystemFabric archiveEventsReaderFactory,
            IChannelsConfigReader channelsConfigReader)
		{
			// Capacity 1 fits the single list this processor enqueues, and MaxSentObjects is set
			// to 1 below to match.
			_queue = new DataQueue<object>(1, false, false);
		    _requestValidator = requestValidator;
			_crossCameraTrackingObjectFinder = new CrossCameraStartLinkFinder(archiveEventsReaderFactory, channelsConfigReader);

            queueReader = _queue;
			MaxSentObjects = 1;
		}


		public override string ToString()
		{
			return "CrossCameraTrackingStartRequestProcessor";
		}


		protected override void _Initialize(CrossCameraTrackingStartRequest request)
		{
		}


		protected override void _PrepareDataForSending(CrossCameraTrackingStartRequest request)
		{
            var archiveEventsReader = ArchiveServiceLocator.GetInstance();
            var objFramepartLinkList = _crossCameraTrackingObjectFinder.GetCrossCameraLinks(archiveEventsReader, request.Parameters) ??
			                           new List<FramePartLink>();


			_queue.Enqueue(objFramepartLinkList);

			_workDone = true;
		}


		protected override bool _WorkDone
		{
			get { return _workDone; }
		}


		protected override void _Release()
		{
		}


		protected override Exception _ValidateRequestSafe(CrossCameraTrackingStartRequest request)
		{
			return _requestValidator.ValidateGroupTrackingStartRequest(request, ClientData);
		}
    }
}
