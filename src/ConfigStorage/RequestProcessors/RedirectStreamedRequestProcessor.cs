/*
 * Base for streamed request processors that produce a single result object. GetData computes it
 * locally when the config storage is available here; otherwise a clone of the request is forwarded
 * to the storage location. The result is computed during _ValidateRequestSafe and stored in
 * Result. _PrepareDataForSending then enqueues it and marks the work done, so validation must run
 * before preparation or a null Result is sent.
 */
using Gardalor;
using Gardalor.Common;
using CommonTools.DataQueue;
using System;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors
{
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal abstract class RedirectStreamedRequestProcessor<TRequestType, TData> : StreamedRequestProcessor<TRequestType, TData> where TRequestType : ServerRequest where TData : class
	{
		private readonly IStorageService _storageLocationService;
		protected readonly IServerConfigProvider ConfigStorageReader;

		private bool _workDone;
		private DataQueue<TData> _queue = new DataQueue<TData>(1);

		protected RedirectStreamedRequestProcessor(IStorageService storageLocationService, IServerConfigProvider configStorageReader)
		{
			_storageLocationService = storageLocationService;
			ConfigStorageReader = configStorageReader;
			// The base class reads from this queue, and MaxSentObjects is set to 1 to match the
			// single Result.
			queueReader = _queue;
			MaxSentObjects = 1;
		}

		protected override void _Initialize(TRequestType request)
		{
		}

		protected override void _Release()
		{
			_queue = null;
		}

		protected override void _PrepareDataForSending(TRequestType request)
		{
			_queue.Enqueue(Result);
			_workDone = true;
		}

		protected override bool _WorkDone
		{
			get { return _workDone; }
		}

		public TData Result { get; private set; }

		protected override Exception _ValidateRequestSafe(TRequestType request)
		{
			try
			{
				// Uses the same loop guard as the command variant: Lifetime above 4 is rejected,
				// and each forward below adds one.
				if (request.Lifetime > 4)
				{
					var message = $"ЕХК: Обнаруженно зацикливание запроса, lifetime={request.Lifetime}";
					ErrorReporter.WriteError(message);
					throw new ConfigStorageException(message);
				}
				if (!_storageLocationService.IsStorageAvailable())
				{
					var protocol = NetworkProtocolProvider.GetNetworkProtocol();
					var serverUrls = new ServerUrls(_storageLocationService.GetStorageInfo().StorageLocation, protocol);

					var cloneRequest = request.CloneRequest<TRequestType>();
					cloneRequest.SetServerUrls(serverUrls);
					cloneRequest.Lifetime = cloneRequest.Lifetime + 1;

					// The proxied response is cast to TData through object. A mismatched type
					// throws and is wrapped by the catch like any other failure, leaving Result
					// unset.
					Result = (TData)(object)PostServerRequestProcessor.GetProxyRequest(cloneRequest);
				}
				else
				{
					Result = GetData(request);
				}
			}
			catch (Exception e)
			{
				return new ConfigStorageException("RedirectStreamedRequestProcessor: ошибка при обработке запроса на сервере.", e);
			}
			return null;
		}

		protected abstract TData GetData(TRequestType request);
	}
}
