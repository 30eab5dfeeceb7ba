/*
 * Serves two archive queries that return arrays of video fragments for one channel: one by time
 * interval, one around a single query time. Each processor does all its loading in _Initialize and
 * puts at most one array into its own queue, which the constructor hands to the base class through
 * queueReader; _PrepareDataForSending does nothing. _WorkDone is true whenever that queue is
 * empty, so a load that yields nothing, or fails, ends the request with no data. Both processors
 * validate requests through RequestValidator, and _Release drops the queue, so _WorkDone must not
 * be read after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using CommonTools.DataQueue;

//-----------------------------------------------------------------------------

namespace Gardalor.ClientServer
{
	[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
	public class GetFragmentsIntervalRequestProcessor :
		StreamedRequestProcessor<GetFragmentsIntervalRequest, VideoFragment[]>
	{
		private readonly RequestValidator _requestValidator;
		private DataQueue<VideoFragment[]> _queue;

		public override string ToString()
		{
			return "GetFragmentsIntervalRequestProcessor";
		}

		public GetFragmentsIntervalRequestProcessor(
			RequestValidator requestValidator)
		{
			_requestValidator = requestValidator;
			_queue = new DataQueue<VideoFragment[]>(8, false, false);
			base.queueReader = _queue;
			MaxSentObjects = 2;
		}   // GetFragmentsIntervalRequestProcessor

		protected override void _Initialize(
			GetFragmentsIntervalRequest request)
		{
			var videoFragments = ArchiveFragmentLoader.GetArchiveFragments(
				request.ChannelId,
				request.FromTime,
				request.ToTime,
				request.MaxObjectsNum,
				request.ArchiveType);

			// The whole interval goes into the queue as one item; a null loader result leaves the
			// queue empty, so the request counts as done at once.
			if (videoFragments != null)
			{
				_queue.Enqueue(videoFragments);
			}
		}	// Initialize

		protected override void _PrepareDataForSending(GetFragmentsIntervalRequest request)
		{
		}	// PrepareDataForSending

		protected override bool _WorkDone { get { return _queue.Count <= 0; } }

		protected override void _Release()
		{
			_queue = null;
		}   // Release

		protected override Exception _ValidateRequestSafe(GetFragmentsIntervalRequest request)
		{
			return _requestValidator.ValidateCommonArchiveRequest(request, ClientData);
		}
	}   // GetFragmentsIntervalRequestProcessor

	[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
	public class GetFragmentsRudeRequestProcessor :
		StreamedRequestProcessor<GetFragmentsRudeRequest, VideoFragment[]>
	{
		private readonly RequestValidator _requestValidator;
		private DataQueue<VideoFragment[]> _queue;

		public override string ToString()
		{
			return "GetFragmentsRudeRequestProcessor";
		}

		public GetFragmentsRudeRequestProcessor(
			RequestValidator requestValidator)
		{
			_requestValidator = requestValidator;
			_queue = new DataQueue<VideoFragment[]>(8, false, false);
			base.queueReader = _queue;
			MaxSentObjects = 2;
		}   // GetFragmentsRudeRequestProcessor

		/// <summary>
		/// Loading and correction share one try block: an exception from either is logged with an
		/// empty message and swallowed, and the queue stays empty.
		/// </summary>
		protected override void _Initialize(
			GetFragmentsRudeRequest request)
		{
			try
			{
				var videoFragments = LoadRudeFragments(request);
				CorrectFragments(videoFragments, request);

				if (videoFragments != null)
				{
					_queue.Enqueue(videoFragments.ToArray());
				}
			}
			catch (Exception ex)
			{
				LoggerFactory.LogErrorWithMessage(ex, "");
			}
		}	// Initialize

		protected override void _PrepareDataForSending(GetFragmentsRudeRequest request)
		{
		}	// PrepareDataForSending

		protected override bool _WorkDone { get { return _queue.Count <= 0; } }

		protected override void _Release()
		{
			_queue = null;
		}   // Release

        protected override Exception _ValidateRequestSafe(GetFragmentsRudeRequest request)
        {
            return _requestValidator.ValidateCommonArchiveRequest(request, ClientData);
        }

		/// <summary>
		/// Builds a rough list from the media reader's FindFragmentsRude result for the query time.
		/// A missing media reader gives an empty list, and the same archive reader also serves as
		/// ArchiveLimits for the depth check.
		/// </summary>
		private List<VideoFragment> LoadRudeFragments(GetFragmentsRudeRequest request)
		{
			var videoManager = ServerContext.GetArchiveReader();
			ArchiveLimits archiveLimits = videoManager;
			var videoFragments = new List<VideoFragment>();

			List<RecordFragment> recordFragments = new List<RecordFragment>();
			using (var mr = videoManager.CreateMediaReader(new MediaRequest(request.ArchiveType, request.MediaType, request.ChannelId)))
			{
				if (mr == null)
				{
					return videoFragments;
				}

				recordFragments.AddRange(mr.FindFragmentsRude(request.QueryTimeUtc));
			}

			// A synthetic fragment is considered only when the earliest found fragment starts no
			// more than 0.95 days before the query time. For a query at 12:00, a fragment starting
			// 26 h earlier is about 1.08 days old and sets noChopre to false, while one 20 h
			// earlier (0.83 days) keeps it true, as does an empty result.
			bool noChopre = true;
			if (recordFragments.Count > 0)
			{
				if ((request.QueryTimeUtc - recordFragments[0].FromTimeUtc).TotalDays > 0.95)
				{
					noChopre = false;
				}
			}
			// For depth-limited CHIPSDevice archives, a fragment ending at the limit time goes
			// first in the list. It starts one day before the limit when the query is at or after
			// it, otherwise one day before the query: with a limit of 10:00 and a query at 08:00
			// it runs from 08:00 the day before to 10:00.
			if (noChopre &&
				archiveLimits.IsDepthLimited() &&
				request.ArchiveType == ArchiveTypes.CHIPSDevice)
			{
				if (request.QueryTimeUtc >= archiveLimits.GetLimitTimeUtc())
				{
					videoFragments.Add(
						new VideoFragment(Guid.NewGuid(),
						new FrameLink(request.ChannelId, archiveLimits.GetLimitTimeUtc().AddDays(-1), null),
						new FrameLink(request.ChannelId, archiveLimits.GetLimitTimeUtc(), null),
						FragmentTypes.intact));
				}
				else
				{
					videoFragments.Add(
						new VideoFragment(Guid.NewGuid(),
						new FrameLink(request.ChannelId, request.QueryTimeUtc.AddDays(-1), null),
						new FrameLink(request.ChannelId, archiveLimits.GetLimitTimeUtc(), null),
						FragmentTypes.intact));
				}
			}

			videoFragments.AddRange(recordFragments.Select(
				c => new VideoFragment(request.ChannelId, new FrameLink(request.ChannelId, c.FromTimeUtc, null), new FrameLink(request.ChannelId, c.ToTimeUtc, null), FragmentTypes.intact)));

			return videoFragments;
		}

        /// <summary>
        /// This applies only to SecurOS3 with a non-empty list. The span from the first fragment's
        /// start to the last fragment's end, swapped if reversed, is reloaded with up to 100000
        /// fragments. The rough list is replaced only when that reload returns something.
        /// </summary>
        private void CorrectFragments(List<VideoFragment> videoFragments, GetFragmentsRudeRequest request)
        {
            if (request.ArchiveType != ArchiveTypes.SecurOS3 || !videoFragments.Any())
            {
                return;
            }
            var begUtc = videoFragments.First().begLink.timestmp;
            var endUtc = videoFragments.Last().endLink.timestmp;

            if (begUtc > endUtc)
            {
                var temp = begUtc;
                begUtc = endUtc;
                endUtc = temp;
            }

            const int maxIntervalCount = 100000;
            var actualFragments = ArchiveFragmentLoader.GetArchiveFragments(request.ChannelId, begUtc, endUtc, maxIntervalCount, request.ArchiveType);
            if (actualFragments == null || !actualFragments.Any())
            {
                return;
            }
            videoFragments.Clear();
            videoFragments.AddRange(actualFragments);
        }
	}   // GetFragmentsRudeRequestProcessor
}
