/*
 * Answers a request for a plugin's extra information by creating an instance of the registered
 * analyst type and streaming back at most one object. All the work happens in
 * _PrepareDataForSending, which enqueues the info into a one-item queue that the base class reads,
 * then reports the work as done. An unknown plugin id is only logged, so the stream ends with
 * nothing sent.
 */
using Gardalor.Analysis;
using Gardalor.ClientServer.ServerCameraScreenObjects;
using Gardalor.Config.ConfigProviding;
using System;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = false, NeedConfig = false, NeedLicense = true, NeedSameVersion = false)]
    class AdditionalPluginInfoRequestProcessor : StreamedRequestProcessor<AdditionalPluginInfoRequest, object>
    {
        private readonly RequestValidator _requestValidator;
        private readonly DataQueue<object> _queue;
        private bool _workDone;
        
        public AdditionalPluginInfoRequestProcessor(RequestValidator requestValidator)
        {
            _queue = new DataQueue<object>(1, false, false);
            _requestValidator = requestValidator;
            // The base class reads outgoing objects from queueReader, so it must point at the same
            // queue that _PrepareDataForSending fills.
            queueReader = _queue;
            MaxSentObjects = 1;
        }

        protected override void _Initialize(AdditionalPluginInfoRequest request)
        {
        }

        protected override void _PrepareDataForSending(AdditionalPluginInfoRequest request)
        {
            if (!AnalystSource.GetInstance().Analysts.ContainsKey(request.PluginId))
            {
                LoggerFactory.LogError($"Requested plugin {request.PluginId} is not registered on server");
            }
            else
            {
                // A fresh analyst is built for every request. If the registered type is not a
                // VideoAnalyst, the "as" cast gives null and a bare object is sent instead.
                VideoAnalyst analyst = Activator.CreateInstance(AnalystSource.GetInstance().Analysts[request.PluginId].AnalystType) as VideoAnalyst;
                object info = new object();
                if (analyst != null)
                {
                    info = analyst.GetAdditionalInfo();
                }

                _queue.Enqueue(info);
            }

            // Set on both branches, so the stream also finishes after the unknown-plugin error.
            _workDone = true;
        }

        protected override bool _WorkDone
        {
            get { return _workDone; }
        }

        protected override void _Release()
        {
        }

        /// <summary>
        /// Validation is delegated to the shared RequestValidator's config-request check, using
        /// this connection's ClientData.
        /// </summary>
        protected override Exception? _ValidateRequestSafe(AdditionalPluginInfoRequest request) => _requestValidator.ValidateConfigRequest(request, ClientData);
    }
}
