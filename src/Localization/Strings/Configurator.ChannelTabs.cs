/*
 * Maps fixed lookup keys to display text for the configurator's server update, channel balancer,
 * connection, channel, group editor and servers screens, each exposed as a static read-only
 * property. Each getter builds nothing and caches nothing: it passes one string literal to
 * LocalizationManager.Instance.Translate and returns the result unchanged. The nested class that
 * holds a property sets the middle segment of its key, so the key reads "Configurator.", then the
 * class name, a dot and the property name. Because the lookup runs on every read, callers get
 * whatever the manager returns at that moment rather than a value captured at startup.
 */
namespace Localization.Strings
{
	public static partial class Configurator
	{
		public static partial class ServerUpdate
		{
			/// <summary>
			/// The server update strings start here; every key in this class begins with
			/// "Configurator.ServerUpdate." and ends with the property's own name. The key is a
			/// literal, not built with nameof, so renaming the property leaves the key unchanged,
			/// while editing the literal changes the entry that is looked up.
			/// </summary>
			public static string LoadPacketIncorrectType
			{
				// The getter has no backing field, so a read never returns an older translation
				// held by this class; the manager instance is fetched again on each access.
				get
				{
					// The key text, with its spelling and letter case, has to match the
					// translation entry character for character, because it is passed to Translate
					// as it stands.
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.LoadPacketIncorrectType");
				}
			}

			/// <summary>
			/// The error text and its window title have separate keys, LoadPacketError and
			/// LoadPacketErrorTitle, so the body and the caption can be translated on their own.
			/// </summary>
			public static string LoadPacketError
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.LoadPacketError");
				}
			}

			public static string LoadPacketErrorTitle
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.LoadPacketErrorTitle");
				}
			}

			/// <summary>
			/// CloseWindowText and CloseWindowTitle form a body and caption pair in the same way,
			/// looked up under two distinct keys.
			/// </summary>
			public static string CloseWindowText
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.CloseWindowText");
				}
			}

			public static string CloseWindowTitle
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.CloseWindowTitle");
				}
			}

			public static string StatusError
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.StatusError");
				}
			}

			/// <summary>
			/// The error properties in this block each return text only. Nothing here reports or
			/// checks the failure itself; the caller chooses which message to show.
			/// </summary>
			public static string ErrorCreateBackup
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ErrorCreateBackup");
				}
			}

			/// <summary>
			/// Property name and key suffix are the same literal text, including how the words are
			/// spelled, so a search for either one finds both the property and the translation
			/// entry.
			/// </summary>
			public static string ErrorUpdatePacketUncorrect
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ErrorUpdatePacketUncorrect");
				}
			}

			public static string ErrorLaunchProgramm
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ErrorLaunchProgramm");
				}
			}

			public static string ErrorStopServer
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ErrorStopServer");
				}
			}

			public static string ErrorInUpdate
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ErrorInUpdate");
				}
			}

			/// <summary>
			/// UpdateCurrentServerInfo and RevertCurrentServerInfo use separate keys, so the update
			/// and revert labels can be worded differently in each language.
			/// </summary>
			public static string UpdateCurrentServerInfo
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.UpdateCurrentServerInfo");
				}
			}

			public static string RevertCurrentServerInfo
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.RevertCurrentServerInfo");
				}
			}

			public static string CASButton
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.CASButton");
				}
			}

			public static string AccessToServerHelp
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.AccessToServerHelp");
				}
			}

			public static string DownloadPacketError
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.DownloadPacketError");
				}
			}

			/// <summary>
			/// UpdateAlreadyInstalled and UpdateCanNotBeInstalled are separate lookups; picking
			/// between them depends on the calling code, not on anything in this getter.
			/// </summary>
			public static string UpdateAlreadyInstalled
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.UpdateAlreadyInstalled");
				}
			}

			public static string UpdateCanNotBeInstalled
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.UpdateCanNotBeInstalled");
				}
			}

			public static string ServerOld
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ServerOld");
				}
			}

			public static string ServerProblems
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ServerProblems");
				}
			}

			/// <summary>
			/// The confirmation text is returned just as Translate gives it; this getter adds no
			/// formatting or placeholder substitution.
			/// </summary>
			public static string RevertStorageServerConfirmation
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.RevertStorageServerConfirmation");
				}
			}

			public static string Canceling
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.Canceling");
				}
			}

			public static string DowngradeInfoTitle
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.DowngradeInfoTitle");
				}
			}

			public static string LoadPackets
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.LoadPackets");
				}
			}

			/// <summary>
			/// Version is a short key in this class and maps to
			/// "Configurator.ServerUpdate.Version", not to any Version key in another class.
			/// </summary>
			public static string Version
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.Version");
				}
			}

			/// <summary>
			/// ServersMustbeUpdated keeps its letter case in the key too, so the translation entry
			/// must use the same lowercase "b".
			/// </summary>
			public static string ServersMustbeUpdated
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.ServersMustbeUpdated");
				}
			}

			public static string NeedManualUpdate
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServerUpdate.NeedManualUpdate");
				}
			}
		}

		/// <summary>
		/// Holds licence-exceeded messages, one key per analytics module, all prefixed with
		/// "Configurator.ChannelBalancer.". With a separate key for each module, a message can name
		/// the module whose licence count ran out, instead of using the single
		/// ConnectionTab.LicenceCountExceeded text.
		/// </summary>
		public static class ChannelBalancer
		{
			/// <summary>
			/// Each module property below follows the pattern of module name plus
			/// "ModuleLicenceExceeded", and its key uses the same suffix.
			/// </summary>
			public static string SoundModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.SoundModuleLicenceExceeded");
				}
			}

			public static string PtzModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.PtzModuleLicenceExceeded");
				}
			}

			/// <summary>
			/// The face detection licence message is separate from the LightFaceRecognition,
			/// CompleteFaceRecognition and VisitorStatisticsFaceRecognition messages further down;
			/// each has its own key.
			/// </summary>
			public static string FaceDetectionModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.FaceDetectionModuleLicenceExceeded");
				}
			}

			public static string InteractiveSearchModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.InteractiveSearchModuleLicenceExceeded");
				}
			}

			/// <summary>
			/// The two plate recognition modules ("Vit" and "LannoNia") have separate keys, so
			/// each can be translated and reported on its own.
			/// </summary>
			public static string PlateRecognitionVitModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.PlateRecognitionVitModuleLicenceExceeded");
				}
			}

			public static string TrackingModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.TrackingModuleLicenceExceeded");
				}
			}

			/// <summary>
			/// PeopleCounter and PeopleCounter3D are separate entries, so the flat and 3D counters
			/// produce different licence texts.
			/// </summary>
			public static string PeopleCounterModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.PeopleCounterModuleLicenceExceeded");
				}
			}

			public static string CrowdCounterModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.CrowdCounterModuleLicenceExceeded");
				}
			}

			public static string HeatMapModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.HeatMapModuleLicenceExceeded");
				}
			}

			public static string QueueCounterModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.QueueCounterModuleLicenceExceeded");
				}
			}

			public static string FishEyeModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.FishEyeModuleLicenceExceeded");
				}
			}

			public static string PlateRecognitionLannoNiaModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.PlateRecognitionLannoNiaModuleLicenceExceeded");
				}
			}

			public static string ActivityMonitoringModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.ActivityMonitoringModuleLicenceExceeded");
				}
			}

			public static string SmokeFireDetectionModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.SmokeFireDetectionModuleLicenceExceeded");
				}
			}

			public static string SoundDetectionModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.SoundDetectionModuleLicenceExceeded");
				}
			}

			public static string AbandonedObjectModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.AbandonedObjectModuleLicenceExceeded");
				}
			}

			public static string PeopleCounter3DModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.PeopleCounter3DModuleLicenceExceeded");
				}
			}

			public static string HardHatDetectionModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.HardHatDetectionModuleLicenceExceeded");
				}
			}

			public static string ShelfFullnessModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.ShelfFullnessModuleLicenceExceeded");
				}
			}

			/// <summary>
			/// The three face recognition variants, Light, Complete and VisitorStatistics, each
			/// read their own key, so each can get its own wording in the translation tables.
			/// </summary>
			public static string LightFaceRecognitionModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.LightFaceRecognitionModuleLicenceExceeded");
				}
			}

			public static string CompleteFaceRecognitionModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.CompleteFaceRecognitionModuleLicenceExceeded");
				}
			}

			public static string VisitorStatisticsFaceRecognitionModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.VisitorStatisticsFaceRecognitionModuleLicenceExceeded");
				}
			}

			/// <summary>
			/// The built-in camera analytics licence text has its own key, kept apart from the
			/// server-side analytics modules above.
			/// </summary>
			public static string CameraBuiltInAnalystModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.CameraBuiltInAnalystModuleLicenceExceeded");
				}
			}

			/// <summary>
			/// The last entry in this class; any new module message added here needs a matching
			/// "Configurator.ChannelBalancer." entry in the translation data.
			/// </summary>
			public static string PosTerminalModuleLicenceExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelBalancer.PosTerminalModuleLicenceExceeded");
				}
			}
		}

		/// <summary>
		/// Strings for the connection tab, keyed under "Configurator.ConnectionTab.". Several of
		/// them describe a channel's enabled features, such as SoundOn, PtzOn and FaceDetectorOn,
		/// and they are separate from the ChannelTab and ChannelBalancer strings that name the same
		/// features.
		/// </summary>
		public static class ConnectionTab
		{
			public static string StandartBrands
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.StandartBrands");
				}
			}

			/// <summary>
			/// SearchByChannelNameAndIp and SearchByChannel are two separate lookups, so a search
			/// field's hint can differ depending on which fields it searches.
			/// </summary>
			public static string SearchByChannelNameAndIp
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.SearchByChannelNameAndIp");
				}
			}

			public static string SearchByChannel
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.SearchByChannel");
				}
			}

			public static string SecObject
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.SecObject");
				}
			}

			public static string Disabled
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.Disabled");
				}
			}

			/// <summary>
			/// The "On" properties from here to SoundTrasmittionOn each map to their own key; none
			/// of them is built from another string or a shared template in this code.
			/// </summary>
			public static string SoundOn
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.SoundOn");
				}
			}

			public static string InteractiveSearchOn
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.InteractiveSearchOn");
				}
			}

			public static string FaceDetectorOn
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.FaceDetectorOn");
				}
			}

			public static string PtzOn
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.PtzOn");
				}
			}

			/// <summary>
			/// The key literal keeps the property's spelling, so the translation entry has to be
			/// named "SoundTrasmittionOn" exactly.
			/// </summary>
			public static string SoundTrasmittionOn
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.SoundTrasmittionOn");
				}
			}

			public static string Errors
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.Errors");
				}
			}

			public static string Channel
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.Channel");
				}
			}

			/// <summary>
			/// This label and CopyChannel below are plain lookups; deleting or copying a channel is
			/// not handled here.
			/// </summary>
			public static string RemoveChannelOrObject
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.RemoveChannelOrObject");
				}
			}

			public static string Additional
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.Additional");
				}
			}

			public static string UserRights
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.UserRights");
				}
			}

			public static string CopyChannel
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.CopyChannel");
				}
			}

			public static string AltStreamIsOffError
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.AltStreamIsOffError");
				}
			}

			/// <summary>
			/// A general licence-count message for this tab, separate from the per-module texts in
			/// ChannelBalancer.
			/// </summary>
			public static string LicenceCountExceeded
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.LicenceCountExceeded");
				}
			}

			public static string ReservingServerError
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.ReservingServerError");
				}
			}

			public static string ConfigIntegrityIsBroken
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.ConfigIntegrityIsBroken");
				}
			}

			public static string ForDoorphoneIsStatus
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.ForDoorphoneIsStatus");
				}
			}

			/// <summary>
			/// TurnOnCamera and TurnOffCamera are a pair of opposite labels with separate keys, so
			/// a toggle can show either one.
			/// </summary>
			public static string TurnOnCamera
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.TurnOnCamera");
				}
			}

			public static string TurnOffCamera
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.TurnOffCamera");
				}
			}

			/// <summary>
			/// The longest key in this class, but resolved the same way as the others: a single
			/// Translate call with the full literal.
			/// </summary>
			public static string SecureConnectionStatusToProxySettingsAvailabilityMessage
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ConnectionTab.SecureConnectionStatusToProxySettingsAvailabilityMessage");
				}
			}
		}

		/// <summary>
		/// Strings for the channel tab, keyed under "Configurator.ChannelTab.". This class and
		/// ChannelsGroupEditor both have properties named Cancel, Fps and InteractiveSearch, but
		/// they read different keys, so the same short name can show different text in the two
		/// classes.
		/// </summary>
		public static class ChannelTab
		{
			/// <summary>
			/// PerspectiveSettings, Perspective, OpenPerspectiveSettings and AboutPerspective are
			/// four separate keys, so the heading, label, button and explanation texts can each be
			/// worded on their own.
			/// </summary>
			public static string PerspectiveSettings
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.PerspectiveSettings");
				}
			}

			public static string SettingsSuccessCleaned
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.SettingsSuccessCleaned");
				}
			}

			/// <summary>
			/// Settings headings such as FaceDetectorSettings, InteractiveSearchSettings and
			/// SoundDetectorSettings are separate from the shorter labels FaceDetector,
			/// InteractiveSearch and SoundDetector further down.
			/// </summary>
			public static string FaceDetectorSettings
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.FaceDetectorSettings");
				}
			}

			public static string InteractiveSearchSettings
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.InteractiveSearchSettings");
				}
			}

			public static string ZonesAndSizes
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.ZonesAndSizes");
				}
			}

			public static string DefaultZone
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.DefaultZone");
				}
			}

			/// <summary>
			/// PerspectiveMustBeActive, MotionDetectorMustBeActive and SoundMustBeActive are
			/// message texts only; checking whether the named feature is active is not done here.
			/// </summary>
			public static string PerspectiveMustBeActive
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.PerspectiveMustBeActive");
				}
			}

			public static string MotionDetectorMustBeActive
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.MotionDetectorMustBeActive");
				}
			}

			public static string SoundMustBeActive
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.SoundMustBeActive");
				}
			}

			public static string SoundDetectorSettings
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.SoundDetectorSettings");
				}
			}

			public static string CameraHasRotationModeWithAnalytics
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.CameraHasRotationModeWithAnalytics");
				}
			}

			public static string UseOnlyIFramesHelp
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.UseOnlyIFramesHelp");
				}
			}

			public static string RightOnChannel
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.RightOnChannel");
				}
			}

			public static string Detector
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Detector");
				}
			}

			/// <summary>
			/// Analytics and AnalyticsHeader further down are two distinct keys, so a section title
			/// can differ from the shorter label.
			/// </summary>
			public static string Analytics
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Analytics");
				}
			}

			public static string HeatMaps
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.HeatMaps");
				}
			}

			/// <summary>
			/// FacesComplete, PlatesComplete and PlatesLight separate the complete and light
			/// variants, and each variant has its own key.
			/// </summary>
			public static string FacesComplete
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.FacesComplete");
				}
			}

			public static string PlatesComplete
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.PlatesComplete");
				}
			}

			public static string PlatesLight
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.PlatesLight");
				}
			}

			public static string Counting
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Counting");
				}
			}

			/// <summary>
			/// Counting and Counting3d are separate keys, in the same way as the PeopleCounter and
			/// PeopleCounter3D licence messages in ChannelBalancer.
			/// </summary>
			public static string Counting3d
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Counting3d");
				}
			}

			public static string Crowds
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Crowds");
				}
			}

			public static string Peoples
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Peoples");
				}
			}

			/// <summary>
			/// The key literal matches the property name letter for letter, so the translation
			/// entry must be named "AbadonedObjects".
			/// </summary>
			public static string AbadonedObjects
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AbadonedObjects");
				}
			}

			public static string PersonalMonitoring
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.PersonalMonitoring");
				}
			}

			public static string SmokeFire
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.SmokeFire");
				}
			}

			public static string FishEye
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.FishEye");
				}
			}

			public static string AutoZoom
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AutoZoom");
				}
			}

			public static string Sabotage
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Sabotage");
				}
			}

			public static string MotionObjects
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.MotionObjects");
				}
			}

			public static string SoundDetector
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.SoundDetector");
				}
			}

			public static string FaceDetector
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.FaceDetector");
				}
			}

			public static string InteractiveSearch
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.InteractiveSearch");
				}
			}

			public static string OpenSettings
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.OpenSettings");
				}
			}

			public static string Perspective
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Perspective");
				}
			}

			public static string OpenPerspectiveSettings
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.OpenPerspectiveSettings");
				}
			}

			/// <summary>
			/// Ok and Cancel are button captions kept in this class's own key space;
			/// ChannelsGroupEditor.Cancel is looked up separately.
			/// </summary>
			public static string Ok
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Ok");
				}
			}

			public static string Cancel
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Cancel");
				}
			}

			public static string Cameras
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Cameras");
				}
			}

			public static string Checking
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Checking");
				}
			}

			public static string AnalyStream
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AnalyStream");
				}
			}

			/// <summary>
			/// Fps here resolves to "Configurator.ChannelTab.Fps"; the group editor's Fps resolves
			/// to a different key.
			/// </summary>
			public static string Fps
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Fps");
				}
			}

			public static string AboutPerspective
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AboutPerspective");
				}
			}

			public static string Scenario
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Scenario");
				}
			}

			/// <summary>
			/// ArchRecTempIsNotSet and AnalyseTempIsNotSet are parallel messages with separate
			/// keys; deciding which condition applies is up to the caller.
			/// </summary>
			public static string ArchRecTempIsNotSet
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.ArchRecTempIsNotSet");
				}
			}

			public static string AnalyseTempIsNotSet
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AnalyseTempIsNotSet");
				}
			}

			/// <summary>
			/// SaveConfig and LoadConfig form a pair of opposite labels, and so do Expand and
			/// Collapse below; each label has its own key.
			/// </summary>
			public static string SaveConfig
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.SaveConfig");
				}
			}

			public static string LoadConfig
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.LoadConfig");
				}
			}

			public static string Expand
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Expand");
				}
			}

			public static string Collapse
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.Collapse");
				}
			}

			public static string CopyForPaste
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.CopyForPaste");
				}
			}

			public static string AutoSearchCamera
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AutoSearchCamera");
				}
			}

			public static string ChannelsTable
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.ChannelsTable");
				}
			}

			/// <summary>
			/// AddSecCh and AddSecObj keep their shortened names in the keys as well, so the
			/// translation entries must use those exact short forms.
			/// </summary>
			public static string AddSecCh
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AddSecCh");
				}
			}

			public static string AddSecObj
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AddSecObj");
				}
			}

			public static string ObjectInfo
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.ObjectInfo");
				}
			}

			public static string AnalyticsHeader
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AnalyticsHeader");
				}
			}

			public static string BuildHierarchy
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.BuildHierarchy");
				}
			}

			public static string AddArchiveMarksCategory
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AddArchiveMarksCategory");
				}
			}

			public static string ServersList
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.ServersList");
				}
			}

			public static string OpenChannelsState
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.OpenChannelsState");
				}
			}

			/// <summary>
			/// The on/off help texts come in two pairs, all cameras and a single camera, and the
			/// four properties read four distinct keys.
			/// </summary>
			public static string AllCamerasIsOnHelp
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AllCamerasIsOnHelp");
				}
			}

			public static string AllCamerasIsOffHelp
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.AllCamerasIsOffHelp");
				}
			}

			public static string CameraIsOnHelp
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.CameraIsOnHelp");
				}
			}

			public static string CameraIsOffHelp
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.CameraIsOffHelp");
				}
			}

			/// <summary>
			/// The thinning strings form two pairs: the layer help texts and the stage labels, each
			/// numbered first and second, four keys in all.
			/// </summary>
			public static string FirstThinningLayerHelp
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.FirstThinningLayerHelp");
				}
			}

			public static string SecondThinningLayerHelp
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.SecondThinningLayerHelp");
				}
			}

			public static string FirstThinningStage
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.FirstThinningStage");
				}
			}

			public static string SecondThinningStage
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.SecondThinningStage");
				}
			}

			public static string OnCamera
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.OnCamera");
				}
			}

			public static string DetectorType
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.DetectorType");
				}
			}

			public static string PlansHeader
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.PlansHeader");
				}
			}

			public static string InternalMotionDetector
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.InternalMotionDetector");
				}
			}

			/// <summary>
			/// The warning and the three window strings after it share the PlatformDisabledFeatures
			/// prefix but are four separate lookups.
			/// </summary>
			public static string PlatformDisabledFeaturesWillDisableWarning
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.PlatformDisabledFeaturesWillDisableWarning");
				}
			}

			/// <summary>
			/// Separate headers for one camera and for a group of cameras; choosing singular or
			/// group wording is up to the caller.
			/// </summary>
			public static string PlatformDisabledFeaturesWindowHeaderOneCamera
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.PlatformDisabledFeaturesWindowHeaderOneCamera");
				}
			}

			public static string PlatformDisabledFeaturesWindowHeaderGroupCameras
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.PlatformDisabledFeaturesWindowHeaderGroupCameras");
				}
			}

			public static string PlatformDisabledFeaturesWindowTitle
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.PlatformDisabledFeaturesWindowTitle");
				}
			}

			public static string TrialLicenseInformation
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.TrialLicenseInformation");
				}
			}

			/// <summary>
			/// The value is returned as Translate gives it; if the text expects a day count,
			/// inserting the number is up to the caller.
			/// </summary>
			public static string TrialLicenseLeftDays
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.TrialLicenseLeftDays");
				}
			}

			public static string UnavailableForVideoAnalyticsServer
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelTab.UnavailableForVideoAnalyticsServer");
				}
			}
		}

		/// <summary>
		/// Strings for editing several channels at once, keyed under
		/// "Configurator.ChannelsGroupEditor.". Names such as Cancel, Fps and InteractiveSearch
		/// repeat short names from ChannelTab but map to this class's own keys.
		/// </summary>
		public static class ChannelsGroupEditor
		{
			public static string EditAllChannels
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.EditAllChannels");
				}
			}

			/// <summary>
			/// ChannelsCounterName and EnabledChannelsCounterName are two captions with separate
			/// keys, one for the total and one for the enabled channels.
			/// </summary>
			public static string ChannelsCounterName
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.ChannelsCounterName");
				}
			}

			public static string EnabledChannelsCounterName
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.EnabledChannelsCounterName");
				}
			}

			public static string WindowTitle
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.WindowTitle");
				}
			}

			public static string RootObjectName
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.RootObjectName");
				}
			}

			public static string AddFirstCamera
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.AddFirstCamera");
				}
			}

			public static string NoCamerasInFolder
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.NoCamerasInFolder");
				}
			}

			public static string ApplyToCameras
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.ApplyToCameras");
				}
			}

			public static string Cancel
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.Cancel");
				}
			}

			/// <summary>
			/// KeepData and SaveData at the end of this class are two separate choices with
			/// separate keys; this code does not say how either choice is handled.
			/// </summary>
			public static string KeepData
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.KeepData");
				}
			}

			public static string OptimalFps
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.OptimalFps");
				}
			}

			public static string Fps
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.Fps");
				}
			}

			/// <summary>
			/// ArchiveIsSpezificNeedUseMcArchive and ArchiveIsSpezific are distinct keys, and both
			/// keep the spelling of their property names.
			/// </summary>
			public static string ArchiveIsSpezificNeedUseMcArchive
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.ArchiveIsSpezificNeedUseMcArchive");
				}
			}

			public static string ArchiveIsSpezific
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.ArchiveIsSpezific");
				}
			}

			/// <summary>
			/// ArchiveTimeSettingsForNChannels and ApplyToNChannels return translated text with
			/// nothing filled in; any channel count is added by the caller.
			/// </summary>
			public static string ArchiveTimeSettingsForNChannels
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.ArchiveTimeSettingsForNChannels");
				}
			}

			public static string ThinningSettingsAreIncorrect
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.ThinningSettingsAreIncorrect");
				}
			}

			public static string CanIncreaseServerCpu
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.CanIncreaseServerCpu");
				}
			}

			public static string InteractiveSearch
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.InteractiveSearch");
				}
			}

			public static string ApplyToNChannels
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.ApplyToNChannels");
				}
			}

			/// <summary>
			/// DeviceMotionDetector and MotionDetector, and likewise DeviceArchive, are separate
			/// keys, so labels for the device's own features can differ from the others.
			/// </summary>
			public static string DeviceMotionDetector
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.DeviceMotionDetector");
				}
			}

			public static string DeviceArchive
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.DeviceArchive");
				}
			}

			public static string ChannelsForEditing
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.ChannelsForEditing");
				}
			}

			public static string MotionDetector
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.MotionDetector");
				}
			}

			/// <summary>
			/// The longer explanation text is a single lookup like the short labels; its length
			/// makes no difference to how it is fetched.
			/// </summary>
			public static string GroupEditorExplanation
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.GroupEditorExplanation");
				}
			}

			public static string SaveData
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ChannelsGroupEditor.SaveData");
				}
			}
		}

		public static partial class ServersTab
		{
			/// <summary>
			/// The servers tab strings use the "Configurator.ServersTab." prefix and the same
			/// one-call getter pattern as every other class here.
			/// </summary>
			public static string LoadingServerInfo
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServersTab.LoadingServerInfo");
				}
			}

			public static string LicenseError
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServersTab.LicenseError");
				}
			}

			public static string Updating
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServersTab.Updating");
				}
			}

			public static string AllServersItem
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServersTab.AllServersItem");
				}
			}

			/// <summary>
			/// WarningAnyAttachedChannels and WarningReplAttachedChannels are two warnings with
			/// separate keys; which one applies is decided by the caller.
			/// </summary>
			public static string WarningAnyAttachedChannels
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServersTab.WarningAnyAttachedChannels");
				}
			}

			public static string WarningReplAttachedChannels
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServersTab.WarningReplAttachedChannels");
				}
			}

			public static string ReceivedServerInfo
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServersTab.ReceivedServerInfo");
				}
			}

			/// <summary>
			/// KeyNumber is the last entry and maps to "Configurator.ServersTab.KeyNumber"; it
			/// returns only the label text, not a key value.
			/// </summary>
			public static string KeyNumber
			{
				get
				{
					return LocalizationManager.Instance.Translate("Configurator.ServersTab.KeyNumber");
				}
			}
		}
	}
}
