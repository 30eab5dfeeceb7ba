/*
 * Sends the storage id as one streamed, boxed Guid. The id is read from the storage service during
 * _ValidateRequestSafe and held in _storageId. _PrepareDataForSending boxes it, enqueues it into
 * the queue the base class reads and marks the work done. _Release drops the queue.
 */
using CommonTools.DataQueue;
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
	internal class GetStorageIdRequestProcessor : StreamedRequestProcessor<GetStorageIdRequest, Box<Guid>>
	{
		private readonly IStorageService _storageLocationService;

		private DataQueue<Box<Guid>> _queue;

		private bool _workDone;

		private Guid _storageId;

		public GetStorageIdRequestProcessor(IConfigServiceHost serverProvidingService)
		{
			_queue = new DataQueue<Box<Guid>>(1, false, false);
			_storageLocationService = serverProvidingService.StorageService;
			queueReader = _queue;
			base.MaxSentObjects = 1;
		}

		protected override void _Initialize(GetStorageIdRequest request)
		{
		}

		protected override void _PrepareDataForSending(GetStorageIdRequest request)
		{
			// The Guid is wrapped in Box to match the stream's Box<Guid> item type. If validation
			// stored no id, Guid.Empty is sent.
			Box<Guid> boxedId = new Box<Guid>(_storageId);
			_queue.Enqueue(boxedId);
			_workDone = true;
		}

		protected override bool _WorkDone => _workDone;

		protected override void _Release()
		{
			_queue = null;
		}

		protected override Exception _ValidateRequestSafe(GetStorageIdRequest request)
		{
			try
			{
				_storageId = _storageLocationService.GetStorageInfo().StorageId;
			}
			catch (Exception ex)
			{
				return new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
			}
			return null;
		}
	}
}
