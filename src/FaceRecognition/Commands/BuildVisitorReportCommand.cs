/*
 * Carries a visitor-report request to the face module and its progress results back, with both
 * types marked for serialization. The command holds a UTC time window, channel ids, a time step,
 * and age, gender, emotion and group filters, all under one report id. The result holds total and
 * unique counts for visitors, gender, age range and emotion, plus progress and an executing flag,
 * under that same id. Neither type computes anything: each keeps what its constructor receives and
 * exposes it through read-only properties.
 */
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Common;
using System;
using System.Collections.Generic;

namespace FaceRecognition.Commands
{
	[Serializable]
	[GardalorSerializable]
	public class BuildVisitorReportCommand : FaceCommand
	{
		/// <summary>
		/// The constructor does not check the time window, so a start later than the end is kept as
		/// given.
		/// </summary>
		private readonly DateTime _startTimeUtc;
		private readonly DateTime _endTimeUtc;
		private readonly List<Guid> _channels;
		private readonly SelectedTimeStep _selectedTimeStep;
		/// <summary>
		/// Each age-range key maps to a flag. The dictionary is stored by reference, so a caller's
		/// later edits show through SelectedAgeRanges.
		/// </summary>
		private readonly Dictionary<SelectedAgeRangeUpperValue, bool> _selectedAgeRanges;
		private readonly SelectedGender _selectedGender;
		private readonly Guid _reporId;
		private readonly bool _shouldStopReportBuilding;
		private readonly List<FaceGroup> _selectedGroups;
		private readonly SelectedEmotion _selectedEmotions;

		/// <summary>
		/// ShouldStopReportBuilding set to true asks that building stop for the report with this
		/// id; the other filters are still carried along.
		/// </summary>
		public BuildVisitorReportCommand(
			DateTime startTimeUtc,
			DateTime endTimeUtc,
			List<Guid> channels,
			SelectedTimeStep selectedTimeStep,
			Dictionary<SelectedAgeRangeUpperValue, bool> selectedAgeRanges,
			SelectedGender selectedGender,
			SelectedEmotion selectedEmotions,
			List<FaceGroup> selectedGroups,
			Guid reportId,
			bool shouldStopReportBuilding)
		{
			// No argument is checked for null, so a null list or dictionary is stored and later
			// returned as null by its getter.
			_startTimeUtc = startTimeUtc;
			_endTimeUtc = endTimeUtc;
			_channels = channels;
			_selectedTimeStep = selectedTimeStep;
			_selectedAgeRanges = selectedAgeRanges;
			_selectedGender = selectedGender;
			_selectedEmotions = selectedEmotions;
			_selectedGroups = selectedGroups;
			_reporId = reportId;
			_shouldStopReportBuilding = shouldStopReportBuilding;
		}
		public DateTime StartTimeUtc => _startTimeUtc;
		public DateTime EndTimeUtc => _endTimeUtc;
		public List<Guid> Channels => _channels;
		public SelectedTimeStep SelectedTimeStep => _selectedTimeStep;
		public Dictionary<SelectedAgeRangeUpperValue, bool> SelectedAgeRanges => _selectedAgeRanges;
		public SelectedGender SelectedGender => _selectedGender;
		/// <summary>
		/// The result type exposes its id under the same name, ReporId.
		/// </summary>
		public Guid ReporId => _reporId;
		public bool ShouldStopReportBuilding => _shouldStopReportBuilding;
		public List<FaceGroup> SelectedGroups => _selectedGroups;
		/// <summary>
		/// The type is a single SelectedEmotion even though the field and property names are
		/// plural.
		/// </summary>
		public SelectedEmotion SelectedEmotions => _selectedEmotions;
	}

	/// <summary>
	/// Progress snapshot of a report build; IsReportBuildingExecuting tells whether more results
	/// for ReporId may follow.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class BuildVisitorReportCommandResult : FaceCommandResult
	{
		/// <summary>
		/// Visitor totals are kept as lists, while gender, age and emotion totals are dictionaries
		/// keyed by category.
		/// </summary>
		private readonly List<int> _visitorsCounts;
		private readonly List<int> _uniqueVisitorsCounts;
		private readonly Dictionary<FaceGender, int> _genderCounts;
		private readonly Dictionary<FaceGender, int> _uniqueGenderCounts;
		private readonly Dictionary<SelectedAgeRangeUpperValue, int> _ageCounts;
		private readonly Dictionary<SelectedAgeRangeUpperValue, int> _uniqueAgeCounts;
		private readonly Dictionary<SelectedEmotion, int> _emotionCounts;
		private readonly Dictionary<SelectedEmotion, int> _uniqueEmotionCounts;
		/// <summary>
		/// Read with ReporId to tell which report this snapshot belongs to and whether it is the
		/// last one.
		/// </summary>
		private readonly bool _isReportBuildingExecuting;
		private readonly Guid _reporId;
		private readonly double _currentProgress;

		/// <summary>
		/// The argument order differs from the field layout, with the unique lists after the
		/// totals, so pass arguments carefully. The base always receives null as its third
		/// argument.
		/// </summary>
		public BuildVisitorReportCommandResult(
			List<int> visitorsCounts,
			Dictionary<FaceGender, int> genderCounts,
			Dictionary<SelectedAgeRangeUpperValue, int> ageCounts,
			List<int> uniqueVisitorsCounts,
			Dictionary<FaceGender, int> uniqueGenderCounts,
			Dictionary<SelectedAgeRangeUpperValue, int> uniqueAgeCounts,
			Dictionary<SelectedEmotion, int> emotionCounts,
			Dictionary<SelectedEmotion, int> uniqueEmotionCounts,
			bool isReportBuildingExecuting,
			Guid reportId,
			double currentProgress,
			bool isCommandFail = false, 
		bool isModuleLoadingFail = false)
			: base(isCommandFail, isModuleLoadingFail, null)
		{
			// Each argument is stored in the field with the matching name, whatever its position.
			// For example, the fourth argument, uniqueVisitorsCounts, fills _uniqueVisitorsCounts.
			_visitorsCounts = visitorsCounts;
			_uniqueVisitorsCounts = uniqueVisitorsCounts;
			_genderCounts = genderCounts;
			_uniqueGenderCounts = uniqueGenderCounts;
			_ageCounts = ageCounts;
			_uniqueAgeCounts = uniqueAgeCounts;
			_emotionCounts = emotionCounts;
			_uniqueEmotionCounts = uniqueEmotionCounts;
			_isReportBuildingExecuting = isReportBuildingExecuting;
			_reporId = reportId;
			// The progress value is stored unchanged, with no clamping or scaling.
			_currentProgress = currentProgress;
		}
		/// <summary>
		/// The getters return the stored collections themselves, so a consumer that edits them
		/// changes this result's contents.
		/// </summary>
		public List<int> VisitorsCounts => _visitorsCounts;
		public List<int> UniqueVisitorsCounts => _uniqueVisitorsCounts;

		public Dictionary<FaceGender, int> GenderCounts => _genderCounts;
		public Dictionary<FaceGender, int> UniqueGenderCounts => _uniqueGenderCounts;

		public Dictionary<SelectedAgeRangeUpperValue, int> AgeCounts => _ageCounts;
		public Dictionary<SelectedAgeRangeUpperValue, int> UniqueAgeCounts => _uniqueAgeCounts;

		public Dictionary<SelectedEmotion, int> EmotionCounts => _emotionCounts;
		public Dictionary<SelectedEmotion, int> UniqueEmotionCounts => _uniqueEmotionCounts;
		public bool IsReportBuildingExecuting => _isReportBuildingExecuting;
		public Guid ReporId => _reporId;
		/// <summary>
		/// Callers see exactly the value passed to the constructor.
		/// </summary>
		public double CurrentProgress => _currentProgress;
	}
}
