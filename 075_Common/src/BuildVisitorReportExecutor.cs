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
/// The server side of the client's visitor report (111 VisitorsReport): the channels' face events of the period, read
/// from the archive with the report's gender, age and emotion filters (QueryOptionsHelper), counted a time step at a
/// time, in all and once a visitor (a person the face was identified as, else its trajectory).
/// </summary>
class BuildVisitorReportExecutor : FaceCommandExecutor
{
	// Events read from the archive at one request.
	private const int PageSize = 1000;

	protected override async Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context,
		IFaceAnalyzer faceIndexFactory)
	{
		var c = (BuildVisitorReportCommand)command;
		// A stop asks nothing more: the report is built at once, so there is nothing running to stop.
		if (c.ShouldStopReportBuilding)
			return CreateResult(c, 0, false);
		if (context.IsDisabled || context.ArchiveEventsReader == null)
			return CreateResult(c, 0, true, context.IsDisabled);

		try
		{
			var step = GetStep(c.SelectedTimeStep);
			var stepCount = Math.Max(1, (int)Math.Ceiling((double)(c.EndTimeUtc - c.StartTimeUtc).Ticks / step.Ticks));
			var result = CreateResult(c, stepCount, false);
			var uniqueInStep = new List<HashSet<Guid>>();
			for (var i = 0; i < stepCount; i++)
				uniqueInStep.Add(new HashSet<Guid>());
			var visitors = new HashSet<Guid>();
			var groupMembers = await Task.Run(() => GetGroupMembers(context, c.SelectedGroups));

			var queryOptions = QueryOptionsHelper.AddQueryOptionsFilter(new RawQueryOptions(), c.SelectedGender,
				c.SelectedAgeRanges ?? new Dictionary<SelectedAgeRangeUpperValue, bool>(), c.SelectedEmotions);
			var eventTypeId = typeof(FaceDetectedNotifyEvent).GUID;
			for (var offset = 0; ; offset += PageSize)
			{
				var found = context.ArchiveEventsReader.FindSpecialEvents(new SpecialEventsSearchParams(
					SelectedItemsStrict<Guid>.CreateStrictSelective(c.Channels), eventTypeId, SelectedItems<EventCategories>.CreateAll(),
					c.StartTimeUtc, c.EndTimeUtc, true, offset, PageSize, null, queryOptions, true));
				foreach (var face in found.Events.Select(e => e.RawEvent).OfType<FaceDetectedNotifyEvent>())
				{
					if (groupMembers != null && !(face.IsIdentified && groupMembers.Contains(face.FaceId)))
						continue;
					var index = (int)((face.EventTime - c.StartTimeUtc).Ticks / step.Ticks);
					if (index < 0 || index >= stepCount)
						continue;
					var visitor = face.IsIdentified ? face.FaceId : face.TrajectoryId != Guid.Empty ? face.TrajectoryId : Guid.NewGuid();
					result.VisitorsCounts[index]++;
					Count(result.GenderCounts, result.AgeCounts, result.EmotionCounts, face);
					if (uniqueInStep[index].Add(visitor))
						result.UniqueVisitorsCounts[index]++;
					if (visitors.Add(visitor))
						Count(result.UniqueGenderCounts, result.UniqueAgeCounts, result.UniqueEmotionCounts, face);
				}
				if (found.Events.Length < PageSize)
					break;
			}
			return result;
		}
		catch (Exception ex)
		{
			LogManager.LogException(ex, command.ToString());
			return CreateResult(c, 0, true);
		}
	}

	// The ids of the persons in the selected groups; null when no group is selected (every face counts).
	private static HashSet<Guid> GetGroupMembers(IEventContext context, List<FaceGroup> selectedGroups)
	{
		if (selectedGroups == null || selectedGroups.Count == 0)
			return null;
		var ids = new HashSet<Guid>(selectedGroups.Select(g => g.Id));
		return new HashSet<Guid>(context.FaceDatabaseProvider.GetRecords()
			.Where(r => r.Groups != null && r.Groups.Any(g => ids.Contains(g.Id))).Select(r => r.Id));
	}

	// A month is taken as 30 days, as the client's export steps it.
	private static TimeSpan GetStep(SelectedTimeStep step)
	{
		switch (step)
		{
			case SelectedTimeStep.Hour: return TimeSpan.FromHours(1);
			case SelectedTimeStep.Day: return TimeSpan.FromDays(1);
			case SelectedTimeStep.Week: return TimeSpan.FromDays(7);
			default: return TimeSpan.FromDays(30);
		}
	}

	private static void Count(Dictionary<FaceGender, int> genders, Dictionary<SelectedAgeRangeUpperValue, int> ages,
		Dictionary<SelectedEmotion, int> emotions, FaceDetectedNotifyEvent face)
	{
		var gender = (FaceGender)face.Gender;
		genders[gender] = genders.TryGetValue(gender, out var n) ? n + 1 : 1;
		// The ranges' upper bounds: under 18, under 30, under 45, the rest.
		var age = face.Age < 18 ? SelectedAgeRangeUpperValue.Young : face.Age < 30 ? SelectedAgeRangeUpperValue.Adult
			: face.Age < 45 ? SelectedAgeRangeUpperValue.MiddleAged : SelectedAgeRangeUpperValue.Senior;
		ages[age] = ages.TryGetValue(age, out n) ? n + 1 : 1;
		var emotion = (FaceEmotion)face.Emotion == FaceEmotion.Happiness ? SelectedEmotion.Positive
			: (FaceEmotion)face.Emotion == FaceEmotion.Neutral ? SelectedEmotion.Neutral
			: (FaceEmotion)face.Emotion == FaceEmotion.Sadness ? SelectedEmotion.Negative : SelectedEmotion.Unknown;
		emotions[emotion] = emotions.TryGetValue(emotion, out n) ? n + 1 : 1;
	}

	private static BuildVisitorReportCommandResult CreateResult(BuildVisitorReportCommand c, int stepCount, bool isCommandFail,
		bool isModuleLoadingFail = false)
	{
		var genders = Enum.GetValues(typeof(FaceGender)).Cast<FaceGender>();
		return new BuildVisitorReportCommandResult(
			Enumerable.Repeat(0, stepCount).ToList(), genders.ToDictionary(g => g, g => 0), new Dictionary<SelectedAgeRangeUpperValue, int>(),
			Enumerable.Repeat(0, stepCount).ToList(), genders.ToDictionary(g => g, g => 0), new Dictionary<SelectedAgeRangeUpperValue, int>(),
			new Dictionary<SelectedEmotion, int>(), new Dictionary<SelectedEmotion, int>(),
			false, c.ReporId, 100, isCommandFail, isModuleLoadingFail);
	}
}
