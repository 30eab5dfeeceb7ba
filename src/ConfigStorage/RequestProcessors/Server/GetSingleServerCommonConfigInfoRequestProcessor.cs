/*
 * Sends the revision ids and timestamp of the single-server config as one streamed item.
 * _ValidateRequestSafe reads the config and keeps a CommonConfigInfo. _PrepareDataForSending puts
 * that object in the queue the base class reads from and sets _workDone. _Release drops the queue.
 */
using CommonTools.DataQueue;
using System;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor;
namespace ConfigStorage.RequestProcessors.Server
{
	[RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = false)]
	internal class GetSingleServerCommonConfigInfoRequestProcessor : StreamedRequestProcessor<GetSingleServerCommonConfigInfoRequest, CommonConfigInfo>
	{
		private readonly ISingleServerConfigReader _singleServerConfigReader;

		private DataQueue<CommonConfigInfo> _queue;

		private bool _workDone;

		private CommonConfigInfo _commonConfigInfo;

		public GetSingleServerCommonConfigInfoRequestProcessor(ISingleServerConfigReader singleServerConfigReader)
		{
			_queue = new DataQueue<CommonConfigInfo>(1, false, false);
			_singleServerConfigReader = singleServerConfigReader;
			queueReader = _queue;
			// _PrepareDataForSending enqueues a single item, matching a MaxSentObjects of 1.
			base.MaxSentObjects = 1;
		}

		protected override void _Initialize(GetSingleServerCommonConfigInfoRequest request)
		{
		}

		protected override void _PrepareDataForSending(GetSingleServerCommonConfigInfoRequest request)
		{
			_queue.Enqueue(_commonConfigInfo);
			_workDone = true;
		}

		protected override bool _WorkDone => _workDone;

		protected override void _Release()
		{
			_queue = null;
		}

		protected override Exception _ValidateRequestSafe(GetSingleServerCommonConfigInfoRequest request)
		{
			try
			{
				SingleServerConfig singleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig();
				// Without a single-server config, validation still succeeds; _commonConfigInfo
				// then stays null, and null is the item enqueued.
				if (singleServerConfig == null)
				{
					return null;
				}
				// Only the config's RevId, PrevRevId and TimeStamp go into the result, not the
				// config itself.
				_commonConfigInfo = new CommonConfigInfo(singleServerConfig.Config.RevId, singleServerConfig.Config.PrevRevId, singleServerConfig.Config.TimeStamp);
			}
			catch (Exception ex)
			{
				return new ConfigStorageException($"{this}: ошибка при обработке запроса на сервере.", ex);
			}
			return null;
		}
	}
}
