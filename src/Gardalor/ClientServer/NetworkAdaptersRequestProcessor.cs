/*
 * Serves a streamed request for the server's network adapters. Validation rejects server editions
 * without network interface support. Initialization fetches the adapter list once from the
 * platform services and enqueues it into the queue that was handed to the base processor as
 * queueReader. The work counts as done once that queue is empty, so the single enqueued list is
 * all there is to send.
 */
using System.Collections.Generic;
using Gardalor.ClientServer;
using Alarus.Logging.Log;
using System;
using Devices.Appms.Desktop.Center;
using System.Linq;
using Alarus.Logging.LogConception;
using Devices.Appms.Common;
using Gardalor.Config;
using Gardalor.Config.LicenseInspection;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
    internal class NetworkAdaptersRequestProcessor : StreamedRequestProcessor<GetNetworkAdaptersRequest, List<NetworkAdapterInfo>>
    {
        readonly global::PlatformServicesProvider _platformServicesProvider;
        private DataQueue<List<NetworkAdapterInfo>> _queue;

        public override string ToString()
        {
            return "NetworkAdaptersRequestProcessor";
        }

        public NetworkAdaptersRequestProcessor(global::PlatformServicesProvider platformServicesProvider)
        {
            this._platformServicesProvider = platformServicesProvider;

            // The same queue is filled by _Initialize and exposed as queueReader, so whatever is
            // enqueued is what the base processor reads.
            _queue = new DataQueue<List<NetworkAdapterInfo>>(32, false, false);
            this.queueReader = this._queue;
        }

        protected override void _Initialize(GetNetworkAdaptersRequest request)
        {
            var result = _platformServicesProvider.GetAppmsRequestProcessor().GetNetworkAdapters();

            _queue.Enqueue(result);
        }

        protected override void _PrepareDataForSending(GetNetworkAdaptersRequest request)
        {
        }

        protected override bool _WorkDone => _queue.Count <= 0;

        /// <summary>
        /// Only drops the reference to the queue; queueReader is not cleared here.
        /// </summary>
        protected override void _Release()
        {
            this._queue = null;
        }

        /// <summary>
        /// The error is returned rather than thrown; null means the request is valid for the
        /// current edition.
        /// </summary>
        protected override Exception _ValidateRequestSafe(GetNetworkAdaptersRequest request)
        {
            if (!BrirarelEditionCapabilities.IsSupportNetworkInterfaces(BrirarelEditionCapabilities.GetCurrentServerEdition()))
            {
                return new Exception("Получение IP Адреса не поддерживается.");
            }
            
            return null;
        }
    }
}
