using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using FaceRecognition.Events;

/// <summary>
/// The server side of the face report's search by likeness (111 FaceReportArchiveProvider): the face events of the
/// analyst's channel, when the command names it or names none (the client sends the command to each channel and joins
/// their answers, so each channel answers for itself), in the period, in the asked order, whose index
/// matches the sought one at Threshold percent or above (compared by the engine's own storage). One page of the archive
/// is read at a command: the answer says whether events are left and which part of the period is still to search
/// (from one tick past the last event read), so the client asks again from there.
/// </summary>
class FindFaceExecutor : FaceCommandExecutor
{
	// Events read from the archive at one command.
	private const int PageSize = 1000;

	protected override Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context,
		IFaceAnalyzer faceIndexFactory)
	{
		if (context.IsDisabled || context.ArchiveEventsReader == null || context.RecognitionModule == null)
			return Task.FromResult<FaceCommandResult>(new FindFaceCommandResult(true, context.IsDisabled));
		try
		{
			var c = (FindFaceCommand)command;
			// The sought face is the only member of a storage of its own; an event matches when the storage finds it.
			var sought = context.RecognitionModule.GetStorage();
			sought.AddIndex(context.IndexSerializer.Decompress(new FaceCompressedIndex(c.Index)), Guid.Empty);
			var channels = c.Channels == null || c.Channels.Count == 0 || c.Channels.Contains(context.ChannelId)
				? new List<Guid> { context.ChannelId } : new List<Guid>();
			var read = context.ArchiveEventsReader.FindSpecialEvents(new SpecialEventsSearchParams(
				SelectedItemsStrict<Guid>.CreateStrictSelective(channels), typeof(FaceDetectedNotifyEvent).GUID,
				SelectedItems<EventCategories>.CreateAll(), c.FromTimeUtc, c.ToTimeUtc, !c.SortByDesc, 0, PageSize,
				null, null, true)).Events ?? new IArchiveEvent[0];

			var faces = new List<IArchiveEvent>();
			var examined = 0;
			foreach (var e in read)
			{
				examined++;
				if (IsMatch(context, sought, e.RawEvent as FaceDetectedNotifyEvent, c.Threshold / 100.0))
					faces.Add(e);
				if (faces.Count >= c.EventCount)
					break;
			}
			var areEventsLeft = examined < read.Length || read.Length == PageSize;
			if (!areEventsLeft)
				return Task.FromResult<FaceCommandResult>(new FindFaceCommandResult(faces, false,
					c.SortByDesc ? c.FromTimeUtc : c.ToTimeUtc, c.SortByDesc ? c.FromTimeUtc : c.ToTimeUtc));
			var last = read[examined - 1].RawEvent.EventTime;
			return Task.FromResult<FaceCommandResult>(c.SortByDesc
				? new FindFaceCommandResult(faces, true, c.FromTimeUtc, last.AddTicks(-1))
				: new FindFaceCommandResult(faces, true, last.AddTicks(1), c.ToTimeUtc));
		}
		catch (Exception ex)
		{
			LogManager.LogException(ex, command.ToString());
			return Task.FromResult<FaceCommandResult>(new FindFaceCommandResult(true));
		}
	}

	private static bool IsMatch(IEventContext context, IFaceIndexStorage sought, FaceDetectedNotifyEvent face, double threshold)
	{
		if (face?.BinaryIndex == null)
			return false;
		try
		{
			return sought.TryFindMatch(context.IndexSerializer.Decompress(new FaceCompressedIndex(face.BinaryIndex)), threshold, out _);
		}
		catch (Exception ex)
		{
			// An index the engine cannot read is no match.
			LogManager.LogException(ex, "FindFace");
			return false;
		}
	}
}
