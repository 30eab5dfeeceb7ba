namespace Localization.Strings
{
    public static partial class Plugins
	{
		public static partial class PeopleCounting
		{
			public static partial class GUI
			{
				public static partial class Report
				{
					/// <summary>
					/// Each getter calls the translation service on every read and returns no
					/// cached copy, so a language switched at run time shows up on the next read;
					/// the key string must match the translation table entry exactly.
					/// </summary>
					public static string InsideSeries {
						get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.InsideSeries");}
					}
					/// <summary>
					/// Total (detailed)
					/// </summary>
					public static string PeopleTotalDetailed {
						// The key is the dotted path of the nested classes plus the property name,
						// so renaming or moving a class or property without changing the key still
						// resolves, but a changed key no longer matches the translation table.
						get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.PeopleTotalDetailed");}
					}
					/// <summary>
					/// Total number of people passed
					/// </summary>
					public static string NumberOfPeoplePassedFrom {
						// These report texts are read one by one, so the order in which they are
						// joined into a sentence is decided by the caller, not by the translation.
						get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.NumberOfPeoplePassedFrom");}
					}
					/// <summary>
					/// at channel(s)
					/// </summary>
					public static string ForChannelsLower {
						get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.ForChannelsLower");}
					}
					/// <summary>
					/// to
					/// </summary>
					public static string ToLower {
						get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.ToLower");}
					}
					/// <summary>
					/// from
					/// </summary>
					public static string FromLower {
						get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.FromLower");}
					}
					/// <summary>
					/// Total:
					/// </summary>
					public static string Total {
						get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.Total");}
					}
					/// <summary>
					/// Time
					/// </summary>
					public static string Time {
						get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting.GUI.Report.Time");}
					}
				}
			}
		}
		/// <summary>
		/// The class name is part of every key below it; moving this class under another namespace
		/// path leaves the keys pointing at the old path unless they are edited too.
		/// </summary>
		public static class Andromeda
		{
			/// <summary>
			/// Andromeda
			/// </summary>
			public static string Name {
				get{return LocalizationManager.Instance.Translate("Plugins.Andromeda.Name");}
			}
			/// <summary>
			/// Server address
			/// </summary>
			public static string ServerAddress {
				// This text and the plugin's Port text are separate keys, so the same label may be
				// translated differently in each plugin.
				get{return LocalizationManager.Instance.Translate("Plugins.Andromeda.ServerAddress");}
			}
			/// <summary>
			/// Port
			/// </summary>
			public static string Port {
				get{return LocalizationManager.Instance.Translate("Plugins.Andromeda.Port");}
			}
			/// <summary>
			/// Account codes
			/// </summary>
			public static string AccountCodes {
				get{return LocalizationManager.Instance.Translate("Plugins.Andromeda.AccountCodes");}
			}
			/// <summary>
			/// Event code
			/// </summary>
			public static string EventCode {
				get{return LocalizationManager.Instance.Translate("Plugins.Andromeda.EventCode");}
			}
			/// <summary>
			/// Group number
			/// </summary>
			public static string GroupNumber {
				get{return LocalizationManager.Instance.Translate("Plugins.Andromeda.GroupNumber");}
			}
			/// <summary>
			/// Zone codes
			/// </summary>
			public static string ZoneCodes {
				get{return LocalizationManager.Instance.Translate("Plugins.Andromeda.ZoneCodes");}
			}
			/// <summary>
			/// Send event date and time
			/// </summary>
			public static string IsDateTimeEnabled {
				get{return LocalizationManager.Instance.Translate("Plugins.Andromeda.IsDateTimeEnabled");}
			}
		}
		/// <summary>
		/// Properties with the same name in different plugin classes use different keys and do not
		/// share a translation.
		/// </summary>
		public static class GyrfalconPlugin
		{
			/// <summary>
			/// Autoplate 
			/// </summary>
			public static string AutoPlate {
				get{return LocalizationManager.Instance.Translate("Plugins.GyrfalconPlugin.AutoPlate");}
			}
			/// <summary>
			/// Port 
			/// </summary>
			public static string Port {
				get{return LocalizationManager.Instance.Translate("Plugins.GyrfalconPlugin.Port");}
			}
			/// <summary>
			/// Connection Name
			/// </summary>
			public static string ConnectionName {
				get{return LocalizationManager.Instance.Translate("Plugins.GyrfalconPlugin.ConnectionName");}
			}
		}
		public static class RayPlugin
		{
			/// <summary>
			/// Autoplate
			/// </summary>
			public static string AutoPlate {
				get{return LocalizationManager.Instance.Translate("Plugins.RayPlugin.AutoPlate");}
			}
		}
		/// <summary>
		/// The height labels below each map to their own key; adding another height needs a new
		/// property and a new translation entry, since nothing here builds the key from a number.
		/// </summary>
		public static class PeopleCounting3D
		{
			/// <summary>
			/// Perssee C
			/// </summary>
			public static string Pc3DPerseePluginName {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.Pc3DPerseePluginName");}
			}
			/// <summary>
			/// PEOPLE COUNTER
			/// </summary>
			public static string Pc3DTitle {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.Pc3DTitle");}
			}
			/// <summary>
			/// Show trajectories
			/// </summary>
			public static string ShowTrajectories {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.ShowTrajectories");}
			}
			/// <summary>
			/// Show contours
			/// </summary>
			public static string ShowContours {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.ShowContours");}
			}
			/// <summary>
			/// Show lines
			/// </summary>
			public static string ShowLine {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.ShowLine");}
			}
			/// <summary>
			/// 100cm Height
			/// </summary>
			public static string H100cm {
				// The number in the property name is part of the key, so H100cm and H110cm are
				// distinct entries.
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.H100cm");}
			}
			/// <summary>
			/// 110cm Height
			/// </summary>
			public static string H110cm {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.H110cm");}
			}
			/// <summary>
			/// 120cm Height
			/// </summary>
			public static string H120cm {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.H120cm");}
			}
			/// <summary>
			/// 130cm Height
			/// </summary>
			public static string H130cm {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.H130cm");}
			}
			/// <summary>
			/// 140cm Height
			/// </summary>
			public static string H140cm {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.H140cm");}
			}
			/// <summary>
			/// 150cm Height
			/// </summary>
			public static string H150cm {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.H150cm");}
			}
			/// <summary>
			/// 160cm Height
			/// </summary>
			public static string H160cm {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.H160cm");}
			}
			/// <summary>
			/// 170cm Height
			/// </summary>
			public static string H170cm {
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.H170cm");}
			}
			/// <summary>
			/// Connection to 'PERSEE people 3D counter' has been interrupted. Plug-in will try to get connection again, after device reconnecting.
			/// </summary>
			public static string DmConnectionLost {
				// The texts of this class are read each time, so a message shown after a reconnect
				// uses whichever language is active at that moment.
				get{return LocalizationManager.Instance.Translate("Plugins.PeopleCounting3D.DmConnectionLost");}
			}
		}
		/// <summary>
		/// The mask detection class has properties with the same names as some here, but its keys
		/// start with its own class name, so the two are translated apart.
		/// </summary>
		public static class HardHatDetection
		{
			/// <summary>
			/// No hardhat 
			/// </summary>
			public static string NoHardhat {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.NoHardhat");}
			}
			/// <summary>
			/// Enable reset counters after  every event transfer
			/// </summary>
			public static string EnableCounterReset {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.EnableCounterReset");}
			}
			/// <summary>
			/// HARD HAT DETECTOR
			/// </summary>
			public static string DetectorTitle {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.DetectorTitle");}
			}
			/// <summary>
			/// HARD HAT VIOLATIONS
			/// </summary>
			public static string ViolationTitle {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.ViolationTitle");}
			}
			/// <summary>
			/// Show bounding boxes
			/// </summary>
			public static string ShowObjRects {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.ShowObjRects");}
			}
			/// <summary>
			/// No SafetyVest 
			/// </summary>
			public static string NoSafetyVest {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.NoSafetyVest");}
			}
			/// <summary>
			/// workwear missing 
			/// </summary>
			public static string WorkwearMissing {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.WorkwearMissing");}
			}
			/// <summary>
			/// Show alert zones
			/// </summary>
			public static string ShowAlertZones {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.ShowAlertZones");}
			}
			/// <summary>
			/// Number of alert zones should be equal to the number of alert zone boundaries.
			/// </summary>
			public static string AlertsCountHint {
				// The hint texts here describe checks made elsewhere; the getters only return the
				// text and do no checking.
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.AlertsCountHint");}
			}
			/// <summary>
			/// Number of alert zones should be equal to the number of colors.
			/// </summary>
			public static string ColorsCountHint {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.ColorsCountHint");}
			}
			/// <summary>
			/// Total count of alert zone boundaries coordinates should be even.
			/// </summary>
			public static string InvalidZoneBoundariesHint {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.InvalidZoneBoundariesHint");}
			}
			/// <summary>
			/// Violation Type
			/// </summary>
			public static string ViolationType {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.ViolationType");}
			}
			/// <summary>
			/// Line Template
			/// </summary>
			public static string LineTemplateName {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.LineTemplateName");}
			}
			/// <summary>
			/// Zone Template
			/// </summary>
			public static string ZoneTemplateName {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.ZoneTemplateName");}
			}
			/// <summary>
			/// Alert Type
			/// </summary>
			public static string AlertType {
				get{return LocalizationManager.Instance.Translate("Plugins.HardHatDetection.AlertType");}
			}
		}
		/// <summary>
		/// These texts describe per-face failure reasons; each reason has its own key so that a
		/// caller can pick one text per result.
		/// </summary>
		public static class FaceRecognitionLight
		{
			/// <summary>
			/// One of the faces is too small
			/// </summary>
			public static string FaceToSmall {
				get{return LocalizationManager.Instance.Translate("Plugins.FaceRecognitionLight.FaceToSmall");}
			}
			/// <summary>
			/// One of the faces not found
			/// </summary>
			public static string FaceNotFound {
				get{return LocalizationManager.Instance.Translate("Plugins.FaceRecognitionLight.FaceNotFound");}
			}
			/// <summary>
			/// One of the faces is turned at wrong angle
			/// </summary>
			public static string FaceWrongAngle {
				get{return LocalizationManager.Instance.Translate("Plugins.FaceRecognitionLight.FaceWrongAngle");}
			}
			/// <summary>
			/// One of the faces is blurred
			/// </summary>
			public static string FaceBlurred {
				get{return LocalizationManager.Instance.Translate("Plugins.FaceRecognitionLight.FaceBlurred");}
			}
			/// <summary>
			/// One of the faces has low norm
			/// </summary>
			public static string FaceLowNorm {
				get{return LocalizationManager.Instance.Translate("Plugins.FaceRecognitionLight.FaceLowNorm");}
			}
		}
		public static class FaceRecognitionComplete
		{
			/// <summary>
			/// Face Recognition (complete)
			/// </summary>
			public static string PluginName {
				get{return LocalizationManager.Instance.Translate("Plugins.FaceRecognitionComplete.PluginName");}
			}
			/// <summary>
			/// Face is covered
			/// </summary>
			public static string FaceIsCovered {
				get{return LocalizationManager.Instance.Translate("Plugins.FaceRecognitionComplete.FaceIsCovered");}
			}
		}
		public static class FaceRecognitionVisitorStatistics
		{
			/// <summary>
			/// Face Recognition (visitors statistics)
			/// </summary>
			public static string PluginName {
				get{return LocalizationManager.Instance.Translate("Plugins.FaceRecognitionVisitorStatistics.PluginName");}
			}
		}
		public static class MaskDetection
		{
			/// <summary>
			/// No Mask 
			/// </summary>
			public static string NoMask {
				get{return LocalizationManager.Instance.Translate("Plugins.MaskDetection.NoMask");}
			}
			/// <summary>
			/// Enable reset counters after  every event transfer
			/// </summary>
			public static string EnableCounterReset {
				get{return LocalizationManager.Instance.Translate("Plugins.MaskDetection.EnableCounterReset");}
			}
			/// <summary>
			/// MASK DETECTOR
			/// </summary>
			public static string DetectorTitle {
				get{return LocalizationManager.Instance.Translate("Plugins.MaskDetection.DetectorTitle");}
			}
			/// <summary>
			/// MASK VIOLATIONS
			/// </summary>
			public static string ViolationTitle {
				get{return LocalizationManager.Instance.Translate("Plugins.MaskDetection.ViolationTitle");}
			}
			/// <summary>
			/// Show bounding boxes
			/// </summary>
			public static string ShowObjRects {
				get{return LocalizationManager.Instance.Translate("Plugins.MaskDetection.ShowObjRects");}
			}
		}
		/// <summary>
		/// Several texts in this class carry a {0} placeholder, so the caller must pass them
		/// through string.Format with one argument or the placeholder shows up literally.
		/// </summary>
		public static class WorkTimeTracking
		{
			/// <summary>
			/// This property has no summary text, but it still resolves through the same key scheme
			/// as the others.
			/// </summary>
			public static string TimeInZone {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.TimeInZone");}
			}
			/// <summary>
			/// Менее {0} ч.
			/// </summary>
			public static string MinInHours {
				// The {0} here is filled with the hour count by the caller; a translation that
				// drops or renumbers the placeholder changes what the formatted text shows.
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.MinInHours");}
			}
			/// <summary>
			/// Более {0} ч.
			/// </summary>
			public static string MaxInHours {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.MaxInHours");}
			}
			/// <summary>
			/// С
			/// </summary>
			public static string From {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.From");}
			}
			/// <summary>
			/// До
			/// </summary>
			public static string To {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.To");}
			}
			/// <summary>
			/// с {0}
			/// </summary>
			public static string FirstEntrance {
				// FirstEntrance and LastExit each take one argument at {0}, and are meant to be
				// joined by the caller into one range text.
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.FirstEntrance");}
			}
			/// <summary>
			/// по {0}
			/// </summary>
			public static string LastExit {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.LastExit");}
			}
			/// <summary>
			/// за {0} ч.
			/// </summary>
			public static string AllTimeSpentInZone {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.AllTimeSpentInZone");}
			}
			/// <summary>
			/// Количество
			/// </summary>
			public static string StayCount {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.StayCount");}
			}
			/// <summary>
			/// нарушений
			/// </summary>
			public static string NumberOfViolations {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.NumberOfViolations");}
			}
			/// <summary>
			/// Рабочие зоны не определены.
			/// </summary>
			public static string MessageNoZones {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.MessageNoZones");}
			}
			/// <summary>
			/// Параметры
			/// </summary>
			public static string SettingsParams {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.SettingsParams");}
			}
			/// <summary>
			/// Нормы
			/// </summary>
			public static string Regulations {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.Regulations");}
			}
			/// <summary>
			/// Интервалы некорректны.
			/// </summary>
			public static string IntervalsAreInvalid {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.IntervalsAreInvalid");}
			}
			/// <summary>
			/// Минимальное и максимальное время, спустя которое должно быть зафиксировано первое событие входа в зону и после которого возможно фиксирование первого события выхода из зоны соответственно.
			/// </summary>
			public static string FirstEntranceHint {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.FirstEntranceHint");}
			}
			/// <summary>
			/// Минимальное и максимальное общее время нахождения сотрудника в рабочей зоне.
			/// </summary>
			public static string AllTimeSpentInZoneHint {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.AllTimeSpentInZoneHint");}
			}
			/// <summary>
			/// +
			/// </summary>
			public static string HintAddition {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.HintAddition");}
			}
			/// <summary>
			/// время выхода
			/// </summary>
			public static string ExitTime {
				get{return LocalizationManager.Instance.Translate("Plugins.WorkTimeTracking.ExitTime");}
			}
		}
		/// <summary>
		/// The numbers inside the blur level labels are part of the translated texts only; nothing
		/// in these getters maps a label to a blur factor.
		/// </summary>
		public static class MotionBlur
		{
			/// <summary>
			/// MotionBlur
			/// </summary>
			public static string PluginName {
				get{return LocalizationManager.Instance.Translate("Plugins.MotionBlur.PluginName");}
			}
			/// <summary>
			/// Motion Blur Settings
			/// </summary>
			public static string SetupWindowName {
				get{return LocalizationManager.Instance.Translate("Plugins.MotionBlur.SetupWindowName");}
			}
			/// <summary>
			/// Factor Of Motion Blur
			/// </summary>
			public static string FactorOfBlur {
				get{return LocalizationManager.Instance.Translate("Plugins.MotionBlur.FactorOfBlur");}
			}
			/// <summary>
			/// 1 (Minimum)
			/// </summary>
			public static string BlurMin {
				get{return LocalizationManager.Instance.Translate("Plugins.MotionBlur.BlurMin");}
			}
			/// <summary>
			/// 7 (Low)
			/// </summary>
			public static string BlurLow {
				get{return LocalizationManager.Instance.Translate("Plugins.MotionBlur.BlurLow");}
			}
			/// <summary>
			/// 16 (Medium)
			/// </summary>
			public static string BlurMedium {
				get{return LocalizationManager.Instance.Translate("Plugins.MotionBlur.BlurMedium");}
			}
			/// <summary>
			/// 25 (High)
			/// </summary>
			public static string BlurHigh {
				get{return LocalizationManager.Instance.Translate("Plugins.MotionBlur.BlurHigh");}
			}
			/// <summary>
			/// 35 (Maximum)
			/// </summary>
			public static string BlurMax {
				get{return LocalizationManager.Instance.Translate("Plugins.MotionBlur.BlurMax");}
			}
			/// <summary>
			/// Display and save motion blur
			/// </summary>
			public static string DisplayBlur {
				get{return LocalizationManager.Instance.Translate("Plugins.MotionBlur.DisplayBlur");}
			}
		}
		public static class InteractiveSearch
		{
			/// <summary>
			/// all categories, except persons
			/// </summary>
			public static string OtherCategories {
				get{return LocalizationManager.Instance.Translate("Plugins.InteractiveSearch.OtherCategories");}
			}
			/// <summary>
			/// Item
			/// </summary>
			public static string Item {
				get{return LocalizationManager.Instance.Translate("Plugins.InteractiveSearch.Item");}
			}
			/// <summary>
			/// An error occured during downloading a frame.
			/// </summary>
			public static string ScreenShotDownloadingError {
				get{return LocalizationManager.Instance.Translate("Plugins.InteractiveSearch.ScreenShotDownloadingError");}
			}
			/// <summary>
			/// This nested class adds "Filters" to the key path, so its keys are one level deeper
			/// than those of the outer class.
			/// </summary>
			public static class Filters
			{
				/// <summary>
				/// animals
				/// </summary>
				public static string AnimalCategory {
					get{return LocalizationManager.Instance.Translate("Plugins.InteractiveSearch.Filters.AnimalCategory");}
				}
				/// <summary>
				/// Enable position search
				/// </summary>
				public static string EnablePositionSearch {
					get{return LocalizationManager.Instance.Translate("Plugins.InteractiveSearch.Filters.EnablePositionSearch");}
				}
				/// <summary>
				/// Enable line crossing search
				/// </summary>
				public static string EnableCrossLineSearch {
					get{return LocalizationManager.Instance.Translate("Plugins.InteractiveSearch.Filters.EnableCrossLineSearch");}
				}
				/// <summary>
				/// Works if the 'Cross line event' set on the Tracker controller with one of directions is checked.
				/// </summary>
				public static string EnablePositionSearchHint {
					get{return LocalizationManager.Instance.Translate("Plugins.InteractiveSearch.Filters.EnablePositionSearchHint");}
				}
				/// <summary>
				/// Apply
				/// </summary>
				public static string SearchSettingApplyButton {
					get{return LocalizationManager.Instance.Translate("Plugins.InteractiveSearch.Filters.SearchSettingApplyButton");}
				}
				/// <summary>
				/// Position search
				/// </summary>
				public static string PositionSearch {
					get{return LocalizationManager.Instance.Translate("Plugins.InteractiveSearch.Filters.PositionSearch");}
				}
				/// <summary>
				/// Line crossing search
				/// </summary>
				public static string LineCrossSearch {
					get{return LocalizationManager.Instance.Translate("Plugins.InteractiveSearch.Filters.LineCrossSearch");}
				}
				/// <summary>
				/// Works with Tracker controller parameters: crossline and both directions or tracking on.
				/// </summary>
				public static string EnableLineCrossSearchHint {
					get{return LocalizationManager.Instance.Translate("Plugins.InteractiveSearch.Filters.EnableLineCrossSearchHint");}
				}
			}
		}
		/// <summary>
		/// The plural category names and the lower-case singular names are separate keys, so both
		/// forms must exist in the translation table.
		/// </summary>
		public static class Tracking
		{
			/// <summary>
			/// People
			/// </summary>
			public static string People {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.People");}
			}
			/// <summary>
			/// Cars
			/// </summary>
			public static string Cars {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Cars");}
			}
			/// <summary>
			/// Bikes
			/// </summary>
			public static string Bikes {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Bikes");}
			}
			/// <summary>
			/// Trucks
			/// </summary>
			public static string Trucks {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Trucks");}
			}
			/// <summary>
			/// Buses
			/// </summary>
			public static string Buses {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Buses");}
			}
			/// <summary>
			/// Trains
			/// </summary>
			public static string Trains {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Trains");}
			}
			/// <summary>
			/// Road Trains
			/// </summary>
			public static string RoadTrain {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.RoadTrain");}
			}
			/// <summary>
			/// Animals
			/// </summary>
			public static string Animal {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Animal");}
			}
			/// <summary>
			/// bus
			/// </summary>
			public static string Bus {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Bus");}
			}
			/// <summary>
			/// truck
			/// </summary>
			public static string Truck {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Truck");}
			}
			/// <summary>
			/// car
			/// </summary>
			public static string Car {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Car");}
			}
			/// <summary>
			/// bike
			/// </summary>
			public static string Motorcycle {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Motorcycle");}
			}
			/// <summary>
			/// train
			/// </summary>
			public static string Train {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Train");}
			}
			/// <summary>
			/// bicycle
			/// </summary>
			public static string Bicycle {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Bicycle");}
			}
			/// <summary>
			/// road trains
			/// </summary>
			public static string RoadTrains {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.RoadTrains");}
			}
			/// <summary>
			/// all vehicles, except animals
			/// </summary>
			public static string AllVehicles {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.AllVehicles");}
			}
			/// <summary>
			/// This parameters will be applied automatically.
			/// </summary>
			public static string VehiclesHint {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.VehiclesHint");}
			}
			/// <summary>
			/// At least one of these options must be checked.
			/// </summary>
			public static string CategoriesHint {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.CategoriesHint");}
			}
			/// <summary>
			/// Objects
			/// </summary>
			public static string Objects {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.Objects");}
			}
			/// <summary>
			/// Vehicle type
			/// </summary>
			public static string VehicleType {
				get{return LocalizationManager.Instance.Translate("Plugins.Tracking.VehicleType");}
			}
		}
	}
}
