/*
 * Sends the storage URL as one streamed string. _ValidateRequestSafe reads the URL from the
 * storage service into _storageUrl and turns any failure into a ConfigStorageException.
 * _PrepareDataForSending enqueues it into the queue the base class reads and sets _workDone.
 * _Release drops the queue.
 */
using CommonTools.DataQueue;
using ConfigStorage.RequestProcessors.Storage;
using System;
using System.Net.Http;
using ConfigStorage.RequestProcessors.Server;
using System.Net.Sockets;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Newtonsoft.Json;
namespace ConfigStorage.RequestProcessors.Server
{
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal class GetStorageUrlRequestProcessor : StreamedRequestProcessor<GetStorageUrlRequest, string>
	{
		private readonly IStorageService _storageLocationService;

		private DataQueue<string> _queue;

		private bool _workDone;

		private string _storageUrl;

		public GetStorageUrlRequestProcessor(IConfigServiceHost serverProvidingService)
		{
			_queue = new DataQueue<string>(1, false, false);
			_storageLocationService = serverProvidingService.StorageService;
			queueReader = _queue;
			// One object may be sent, matching the single string enqueued in
			// _PrepareDataForSending.
			base.MaxSentObjects = 1;
		}

		protected override void _Initialize(GetStorageUrlRequest request)
		{
		}

		protected override void _PrepareDataForSending(GetStorageUrlRequest request)
		{
			// If validation stored no URL, the enqueued item is null.
			_queue.Enqueue(_storageUrl);
			_workDone = true;
		}

		protected override bool _WorkDone => _workDone;

		protected override void _Release()
		{
			_queue = null;
		}

		protected override Exception _ValidateRequestSafe(GetStorageUrlRequest request)
		{
			try
			{
				_storageUrl = _storageLocationService.GetStorageInfo().StorageUrl;
			}
			catch (Exception ex)
			{
				return new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
			}
			return null;
		}
	}
}
