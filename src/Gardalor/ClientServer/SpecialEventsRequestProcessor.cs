/*
 * Searches the archive for special events on a user's behalf and sends back one
 * FindSpecialEventsResult. All work happens in _Initialize: the channel list is narrowed to the
 * user's rights, the other search options are copied from the request, and a result is queued only
 * when events are found. _WorkDone is true while the queue is empty, so no result, or an error,
 * ends the request with nothing sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

//-----------------------------------------------------------------------------


namespace Gardalor.ClientServer
{
	[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
	internal class SpecialEventsRequestProcessor :
		StreamedRequestProcessor<SpecialEventsRequest, FindSpecialEventsResult>
	{
		private readonly IAuthorizator _authorizator;
		private DataQueue<FindSpecialEventsResult> _queue;

		public SpecialEventsRequestProcessor(IAuthorizator authorizator)
		{
			_authorizator = authorizator;
			_queue = new DataQueue<FindSpecialEventsResult>(32, false, false);
			base.queueReader = _queue;
		}

		public override string ToString()
		{
			return "SpecialEventsRequestProcessor";
		}

		protected override void _Initialize(
			SpecialEventsRequest request)
		{
			try
			{
				var eventsProvider = ServerContext.GetArchiveReader();

				List<IArchiveEvent> archiveEvents;

				List<Guid> channelIds = null;
				// A null selection stays null and is passed on as is only for super users; for
				// others it stands for every configured channel. The selection is then filtered by
				// the user's archive rights.
				if (request.Options.SelectedChannels != null || !_authorizator.AuthenticateSuperUser(request.AuthInfo))
				{
					channelIds = new List<Guid>();
					var selectedChannels = request.Options.SelectedChannels != null
						? request.Options.SelectedChannels.Items
						: ServerContext.Config.ChannelsConfig.SecChannels.Select(c => c.Id);
					// A non-super user who selects channels A and B but has archive rights only to
					// A searches A alone; with no selection, every configured channel is filtered
					// the same way.
					channelIds.AddRange((!_authorizator.AuthenticateSuperUser(request.AuthInfo))
						? selectedChannels.Where(c => _authorizator.IsGrantedArchiveForUser(request.AuthInfo, c))
						: selectedChannels);
				}

				var options = new FindSpecialEventsOptions(
					channelIds.ToSelectedItemsStrict(),
					request.Options.SelectedEventTypeId,
					request.Options.SelectedCategories,
					request.Options.StartTime,
					request.Options.FinishTime,
					request.Options.IsSearchFromBegin,
					request.Options.Offset,
					request.Options.Limit,
					request.Options.Comment,
					request.Options.ArchiveType,
					request.Options.QueryOptions,
					request.Options.NeedOptionalFields,
					request.Options.SelectedEventTypeIds);
				var findResult =
					eventsProvider.FindSpecialEvents(options, out archiveEvents);

				// The result is queued only when FindSpecialEvents returns a value above zero and
				// a list comes back; the archive's last record time is read after the search and
				// sent with the events.
				if (findResult > 0
					&& archiveEvents != null)
				{
					DateTime? lastWritingTime = eventsProvider.GetLastRecordTime();
					_queue.Enqueue(new FindSpecialEventsResult(lastWritingTime, archiveEvents.ToArray()));
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, which leaves the queue empty.
				LoggerFactory.LogErrorWithMessage(ex, "");
			}
		}

		protected override void _PrepareDataForSending(
			SpecialEventsRequest request)
		{
		}	// PrepareDataForSending

		protected override bool _WorkDone => _queue.Count <= 0;

		protected override void _Release()
		{
			_queue = null;
		}	// Release
	}
}
