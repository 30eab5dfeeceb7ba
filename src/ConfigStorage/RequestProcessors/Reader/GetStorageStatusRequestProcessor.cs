/*
 * Reports whether the configuration storage is active and reachable. If this server's storage is
 * unavailable, a clone of the request is forwarded to the storage location with Lifetime raised by
 * one. Otherwise the status is read locally. An active status is then checked by sending a
 * server-info request to the storage's local URL, which yields Active or
 * ActiveInCorrectStorageUrl, and the result is kept for _PrepareDataForSending to queue as the
 * single sent object.
 */
using System;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.Network;

namespace ConfigStorage.RequestProcessors.Reader
{
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal class GetStorageStatusRequestProcessor : StreamedRequestProcessor<GetStorageStatusRequest, StorageStatus>
	{
		private readonly IConfigSynchronizer _configStorageService;
		private readonly IStorageService _storageLocationService;

		private DataQueue<StorageStatus> _queue;

		private bool _workDone;

		private StorageStatus _storageStatus;

		protected override bool _WorkDone
		{
			get { return _workDone; }
		}

		public GetStorageStatusRequestProcessor(IConfigServiceHost serverProvidingService, IConfigSynchronizer configStorageService)
		{
			_queue = new DataQueue<StorageStatus>(1);
			_configStorageService = configStorageService;
			_storageLocationService = serverProvidingService.StorageService;
			queueReader = _queue;
			MaxSentObjects = 1;
		}

		protected override void _Initialize(GetStorageStatusRequest request)
		{}

		protected override void _PrepareDataForSending(GetStorageStatusRequest request)
		{
			_queue.Enqueue(_storageStatus);
			_workDone = true;
		}

		protected override void _Release()
		{
			_queue = null;
		}

		protected override Exception _ValidateRequestSafe(GetStorageStatusRequest request)
		{
			try
			{
				// Guards against endless forwarding: a request carrying Lifetime 4 still passes
				// and is forwarded with 5, and a copy carrying 5 would be refused by this check.
				// The throw is caught below and returned wrapped, like any other failure.
				if (request.Lifetime > 4)
				{
					string message = string.Format("ЕХК: Обнаруженно зацикливание запроса lifetime={0}", request.Lifetime);
					ErrorReporter.WriteError(message);
					throw new ConfigStorageException(message);
				}
				// These URLs are used both as the forwarding target and for the reachability probe
				// after either branch.
				var serverLocation = _storageLocationService.GetStorageInfo().StorageLocation;
				NetworkProtocol protocol = NetworkProtocolProvider.GetNetworkProtocol();
				var serverUrls = new ServerUrls(serverLocation, protocol);
				StorageStatus storageStatus;
				if (!_storageLocationService.IsStorageAvailable())
				{
					// Cloning leaves the incoming request unchanged while the copy gets new URLs
					// and a higher Lifetime.
					GetStorageStatusRequest getStorageStatusRequest = RequestCloner.Clone<GetStorageStatusRequest>(request);
					getStorageStatusRequest.SetServerUrls(serverUrls);
					getStorageStatusRequest.Lifetime = request.Lifetime + 1;
					// The cast assumes the remote server answered with a StorageStatus; any other
					// result throws and is wrapped below.
					storageStatus = (StorageStatus)ServerExecutor.Execute(getStorageStatusRequest);
				}
				else
				{
					storageStatus = _configStorageService.ConfigStorageReader.GetStorageStatus();
				}
				if (storageStatus.IsActive)
				{
					// A null answer from the storage's local URL means the storage is active but
					// not reachable at the stored address.
					if (ServerExecutor.TryExecute(new ServerInfoRequest(serverUrls.LocalUrl)) == null)
					{
						_storageStatus = StorageStatus.ActiveInCorrectStorageUrl;
						return null;
					}
					_storageStatus = StorageStatus.Active;
					return null;
				}
				_storageStatus = StorageStatus.NonActive;
				return null;
			}
			catch (Exception x)
			{
				return new ConfigStorageException(string.Format("{0}: ошибка при обработке запроса на сервере.", this), x);
			}
		}
	} 
}
