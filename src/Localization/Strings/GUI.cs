/*
 * Maps nested static classes to translation keys so that UI code can fetch localized text through
 * typed properties instead of raw strings. Each getter passes a fixed key literal to
 * LocalizationManager.Instance.Translate and returns the result unchanged. The key is built as
 * "GUI", then the chain of nested class names, then the property name, joined with dots, so the
 * class path and the key path match. Nothing is cached or kept between reads. Each access makes a
 * new Translate call, and a caller that stores the returned string keeps the value from the moment
 * it read it.
 */
namespace Localization.Strings {
	public static partial class GUI {
		public static partial class ContactsMessageControl {
			/// <summary>
			/// Reading this property sends "GUI.ContactsMessageControl.NewProject" to the shared
			/// Translate call, and the caller receives whatever that call returns. This class adds
			/// no fallback or formatting of its own.
			/// </summary>
			public static string NewProject { get { return LocalizationManager.Instance.Translate("GUI.ContactsMessageControl.NewProject"); } }
			/// <summary>
			/// The key literal is written out by hand rather than derived from the property name,
			/// so renaming the property leaves the key untouched, and editing the key without the
			/// resource entry breaks the lookup.
			/// </summary>
			public static string HelpOnline { get { return LocalizationManager.Instance.Translate("GUI.ContactsMessageControl.HelpOnline"); } }
		}

		/// <summary>
		/// Archive holds top-level archive texts and also groups two nested classes whose keys
		/// carry an extra segment. For example, GUI.Archive.Report.Title ends up as
		/// "GUI.Archive.Report.Title".
		/// </summary>
		public static class Archive {
			/// <summary>
			/// The key has only two segments after "GUI" because this property sits directly in
			/// Archive and not in Report or ArchiveBottomPanel.
			/// </summary>
			public static string ExportFinishing { get { return LocalizationManager.Instance.Translate("GUI.Archive.ExportFinishing"); } }
			/// <summary>
			/// The start and end context-menu items form a pair that differ only in the word Start
			/// or End inside the key. A change to one usually needs the matching change to the
			/// other.
			/// </summary>
			public static string SetStartExportIntervalTimeContextMenuItem { get { return LocalizationManager.Instance.Translate("GUI.Archive.SetStartExportIntervalTimeContextMenuItem"); } }
			public static string SetEndExportIntervalTimeContextMenuItem { get { return LocalizationManager.Instance.Translate("GUI.Archive.SetEndExportIntervalTimeContextMenuItem"); } }
			/// <summary>
			/// The key repeats the property name letter for letter, including its spelling. The
			/// resource table must use exactly "GUI.Archive.SetStartExportIntervelToolTip" for this
			/// lookup to find an entry.
			/// </summary>
			public static string SetStartExportIntervelToolTip { get { return LocalizationManager.Instance.Translate("GUI.Archive.SetStartExportIntervelToolTip"); } }
			/// <summary>
			/// This key mirrors the start tooltip above with End in place of Start, and it keeps
			/// the same spelling, so both entries must be keyed consistently in the resources.
			/// </summary>
			public static string SetEndExportIntervelToolTip { get { return LocalizationManager.Instance.Translate("GUI.Archive.SetEndExportIntervelToolTip"); } }

			/// <summary>
			/// Report nests inside Archive, so every key here starts with "GUI.Archive.Report." and
			/// not "GUI.Report.". Moving the class would not move its keys, because they are
			/// literals.
			/// </summary>
			public static class Report {
				/// <summary>
				/// Report has many Header and ToolTip pairs, such as IsArchiveExists and
				/// IsArchiveExistsToolTip. The two members of a pair are separate keys and are
				/// translated independently.
				/// </summary>
				public static string IsArchiveExists { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.IsArchiveExists"); } }
				/// <summary>
				/// The value is fetched by key like every other entry here. The property name gives
				/// no hint about what text the resource holds.
				/// </summary>
				public static string None { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.None"); } }
				public static string Title { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.Title"); } }
				/// <summary>
				/// This tooltip pairs with IsArchiveExists above. Both resolve through their own
				/// key, so one can exist in the resources while the other is absent.
				/// </summary>
				public static string IsArchiveExistsToolTip { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.IsArchiveExistsToolTip"); } }
				/// <summary>
				/// The column-header keys in Report end in "Header", and a few of them have a
				/// matching "ToolTip" key. ChannelHeader has no tooltip partner in this class.
				/// </summary>
				public static string ChannelHeader { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.ChannelHeader"); } }
				/// <summary>
				/// This tooltip pairs with MinArchiveDepthFromSettingsHeader further down.
				/// Declaration order has no effect on the lookup, because each property carries its
				/// own complete key.
				/// </summary>
				public static string MinArchiveDepthFromSettingsToolTip { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.MinArchiveDepthFromSettingsToolTip"); } }
				/// <summary>
				/// SumOfDaysWithArchive has a header and a tooltip, declared next to each other.
				/// Both keys share the same prefix and differ only in the final suffix.
				/// </summary>
				public static string SumOfDaysWithArchiveHeader { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.SumOfDaysWithArchiveHeader"); } }
				public static string SumOfDaysWithArchiveToolTip { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.SumOfDaysWithArchiveToolTip"); } }
				/// <summary>
				/// This is the header half of the pair whose tooltip is declared above. Its key is
				/// "GUI.Archive.Report.MinArchiveDepthFromSettingsHeader".
				/// </summary>
				public static string MinArchiveDepthFromSettingsHeader { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.MinArchiveDepthFromSettingsHeader"); } }
				public static string Export { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.Export"); } }
				/// <summary>
				/// The max-depth pair mirrors the min-depth pair with Max in place of Min. Here the
				/// tooltip is declared before the header, which changes nothing at runtime.
				/// </summary>
				public static string MaxArchiveDepthFromSettingsToolTip { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.MaxArchiveDepthFromSettingsToolTip"); } }
				public static string MaxArchiveDepthFromSettingsHeader { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.MaxArchiveDepthFromSettingsHeader"); } }
				/// <summary>
				/// Every Report header resolves independently. If a caller builds a table from
				/// several headers, it makes one Translate call per header on every read.
				/// </summary>
				public static string MonthNameHeader { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.MonthNameHeader"); } }
				/// <summary>
				/// ExportFinished sits in Report, while a similarly named ExportFinishing sits
				/// directly in Archive. Their keys differ in both the path and the last word.
				/// </summary>
				public static string ExportFinished { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.ExportFinished"); } }
				/// <summary>
				/// The returned text is used as given. Any file-name rules or extension handling
				/// would have to happen in the caller, because this getter only returns the
				/// translation.
				/// </summary>
				public static string ExportFileName { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.ExportFileName"); } }
				public static string ExportDialogTitle { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.ExportDialogTitle"); } }
				/// <summary>
				/// Reading this returns the translation for
				/// "GUI.Archive.Report.ServerApiNotSupported". The getter does not check anything
				/// about a server itself.
				/// </summary>
				public static string ServerApiNotSupported { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.ServerApiNotSupported"); } }
				/// <summary>
				/// The five Legend properties share the "Legend" prefix and each end with Title or
				/// Titile, exactly as written. The resource keys must match that spelling one for
				/// one.
				/// </summary>
				public static string LegendTimeTitle { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.LegendTimeTitle"); } }
				/// <summary>
				/// The key contains "Titile", copied from the property name. A resource stored
				/// under "LegendWeekendsTitle" would not be found by this getter.
				/// </summary>
				public static string LegendWeekendsTitile { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.LegendWeekendsTitile"); } }
				/// <summary>
				/// This property and the next form a pair that differs only by "Not" in the key.
				/// They resolve to two unrelated resource entries.
				/// </summary>
				public static string LegendArchiveWasNotRecordedTitle { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.LegendArchiveWasNotRecordedTitle"); } }
				public static string LegendArchiveWasRecordedTitle { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.LegendArchiveWasRecordedTitle"); } }
				/// <summary>
				/// This is the last Legend key. Adding another legend entry means adding a property
				/// here with its key literal and a matching resource entry.
				/// </summary>
				public static string LegendSystemColumnsTitle { get { return LocalizationManager.Instance.Translate("GUI.Archive.Report.LegendSystemColumnsTitle"); } }
			}

			/// <summary>
			/// ArchiveBottomPanel is the second class nested in Archive. Its keys carry the
			/// "GUI.Archive.ArchiveBottomPanel." prefix, for example
			/// "GUI.Archive.ArchiveBottomPanel.ShowMarks".
			/// </summary>
			public static class ArchiveBottomPanel {
				public static string ShowMarks { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.ShowMarks"); } }
				/// <summary>
				/// All and AllEvents are distinct keys even though one name is a prefix of the
				/// other. The lookup matches the full literal, so they never collide.
				/// </summary>
				public static string All { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.All"); } }
				public static string AllEvents { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.AllEvents"); } }
				/// <summary>
				/// The time-step entries HalfSecond, Second, FiveSeconds, TenSeconds and
				/// ThirtySeconds return only labels. No numeric duration is stored or returned by
				/// these getters.
				/// </summary>
				public static string HalfSecond { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.HalfSecond"); } }
				public static string Second { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.Second"); } }
				public static string FiveSeconds { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.FiveSeconds"); } }
				public static string TenSeconds { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.TenSeconds"); } }
				/// <summary>
				/// The five Filter properties each end in "Filter" and resolve separately. A caller
				/// listing all filters reads each property once.
				/// </summary>
				public static string MotionFilter { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.MotionFilter"); } }
				public static string ActionFilter { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.ActionFilter"); } }
				public static string BookmarksFilter { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.BookmarksFilter"); } }
				public static string AnalystFilter { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.AnalystFilter"); } }
				public static string AlarmFilter { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.AlarmFilter"); } }
				/// <summary>
				/// ThirtySeconds is declared after the filters rather than with the other time
				/// steps. Lookup is by key alone, so its position in the class does not matter.
				/// </summary>
				public static string ThirtySeconds { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.ThirtySeconds"); } }
				/// <summary>
				/// This is the last key in the ArchiveBottomPanel group. Its key is
				/// "GUI.Archive.ArchiveBottomPanel.SingleCameraEvents".
				/// </summary>
				public static string SingleCameraEvents { get { return LocalizationManager.Instance.Translate("GUI.Archive.ArchiveBottomPanel.SingleCameraEvents"); } }
			}
		}

		/// <summary>
		/// ScrollableListView sits directly under GUI, so its keys have the form
		/// "GUI.ScrollableListView.Name". Its texts come in opposing pairs, such as Pause and
		/// UnPause or LoadingPrev and LoadingNext.
		/// </summary>
		public static class ScrollableListView {
			/// <summary>
			/// Pause and UnPause are separate keys. A control that toggles between them must read
			/// the matching property on each state change, because nothing here tracks the state.
			/// </summary>
			public static string Pause { get { return LocalizationManager.Instance.Translate("GUI.ScrollableListView.Pause"); } }
			public static string UnPause { get { return LocalizationManager.Instance.Translate("GUI.ScrollableListView.UnPause"); } }
			/// <summary>
			/// LoadingPrev and LoadingNext differ only in the final word of the key and resolve
			/// independently.
			/// </summary>
			public static string LoadingPrev { get { return LocalizationManager.Instance.Translate("GUI.ScrollableListView.LoadingPrev"); } }
			public static string LoadingNext { get { return LocalizationManager.Instance.Translate("GUI.ScrollableListView.LoadingNext"); } }
			public static string NewItems { get { return LocalizationManager.Instance.Translate("GUI.ScrollableListView.NewItems"); } }
		}

		/// <summary>
		/// Most self-diagnostics messages come as Short and Full pairs, or as Short with a
		/// Recomendation partner. Each half is a separate key, for example
		/// "GUI.SelfDiagnostics.DecodingErrorsDetectedShort" and
		/// "GUI.SelfDiagnostics.DecodingErrorsDetectedFull".
		/// </summary>
		public static class SelfDiagnostics {
			public static string DecodingErrorsDetectedShort { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.DecodingErrorsDetectedShort"); } }
			/// <summary>
			/// The Full variant has its own resource entry. It is not built from the Short text, so
			/// the two can be translated independently.
			/// </summary>
			public static string DecodingErrorsDetectedFull { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.DecodingErrorsDetectedFull"); } }

			public static string PossibleProxyModeNotActivatedShort { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.PossibleProxyModeNotActivatedShort"); } }
			public static string PossibleProxyModeNotActivatedFull { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.PossibleProxyModeNotActivatedFull"); } }

			/// <summary>
			/// DeviceConnectionLost has a Short key but no Full key in this class. Its longer
			/// partner is DeviceConnectionLostRecomendation, declared below.
			/// </summary>
			public static string DeviceConnectionLostShort { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.DeviceConnectionLostShort"); } }

			/// <summary>
			/// The key keeps the spelling "Recomendation" from the property name, and the resource
			/// entry must use the same spelling.
			/// </summary>
			public static string DeviceConnectionLostRecomendation { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.DeviceConnectionLostRecomendation"); } }

			public static string SwitchOffNotifications { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.SwitchOffNotifications"); } }

			/// <summary>
			/// SwitchOffNotificationsGuide is a separate key from SwitchOffNotifications above,
			/// even though it shares that prefix.
			/// </summary>
			public static string SwitchOffNotificationsGuide { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.SwitchOffNotificationsGuide"); } }

			public static string NoProblemsDetected { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.NoProblemsDetected"); } }

			/// <summary>
			/// The configurator window title and button title are distinct keys. Changing one
			/// translation leaves the other as it is.
			/// </summary>
			public static string ConfiguratorWindowTitle { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.ConfiguratorWindowTitle"); } }

			public static string ConfiguratorButtonTitle { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.ConfiguratorButtonTitle"); } }

			public static string ProblemResolved { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.ProblemResolved"); } }

			/// <summary>
			/// Recomendations here is a single top-level SelfDiagnostics key. It is distinct from
			/// the per-note "Recommendations" or "Recommendatios" keys inside HelpfulNotes.
			/// </summary>
			public static string Recomendations { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.Recomendations"); } }

			public static string ClientMemoryOverloadShort { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.ClientMemoryOverloadShort"); } }
			/// <summary>
			/// This pairs with ClientMemoryOverloadShort and follows the Short plus Recomendation
			/// pattern, not the Short plus Full pattern.
			/// </summary>
			public static string ClientMemoryOverloadRecomendation { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.ClientMemoryOverloadRecomendation"); } }

			/// <summary>
			/// ServerHasIssuesStatus ends in "Status" and has no Short or Full partner.
			/// </summary>
			public static string ServerHasIssuesStatus { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.ServerHasIssuesStatus"); } }

			public static string ArchiveSaveProblemShort { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.ArchiveSaveProblemShort"); } }

			public static string ArchiveSaveProblemFull { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.ArchiveSaveProblemFull"); } }

			/// <summary>
			/// Each Short and Full pair from here down, ConfigurationSettingsChanged, SkippedAlarm,
			/// HighCpuConsumptionDetected, IncompatibilityDetected and
			/// InterserverReservingProblemDetected, follows the same two-key scheme. A new
			/// diagnostic would normally add both keys.
			/// </summary>
			public static string ConfigurationSettingsChangedShort { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.ConfigurationSettingsChangedShort"); } }

			public static string ConfigurationSettingsChangedFull { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.ConfigurationSettingsChangedFull"); } }

			public static string SkippedAlarmShort { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.SkippedAlarmShort"); } }

			public static string SkippedAlarmFull { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.SkippedAlarmFull"); } }

			public static string HighCpuConsumptionDetectedShort { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HighCpuConsumptionDetectedShort"); } }

			public static string HighCpuConsumptionDetectedFull { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HighCpuConsumptionDetectedFull"); } }

			public static string IncompatibilityDetectedShort { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.IncompatibilityDetectedShort"); } }

			public static string IncompatibilityDetectedFull { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.IncompatibilityDetectedFull"); } }

			public static string InterserverReservingProblemDetectedShort { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.InterserverReservingProblemDetectedShort"); } }

			public static string InterserverReservingProblemDetectedFull { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.InterserverReservingProblemDetectedFull"); } }

			/// <summary>
			/// MissedCallDoorphone stands alone, with no Short or Full suffix. Its key is
			/// "GUI.SelfDiagnostics.MissedCallDoorphone".
			/// </summary>
			public static string MissedCallDoorphone { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.MissedCallDoorphone"); } }

			/// <summary>
			/// HelpfulNotes adds two levels of nesting, so keys take the form
			/// "GUI.SelfDiagnostics.HelpfulNotes.Note.Field". For example, ApplicationCrash.Title
			/// resolves "GUI.SelfDiagnostics.HelpfulNotes.ApplicationCrash.Title".
			/// </summary>
			public static class HelpfulNotes {
				/// <summary>
				/// Most notes expose Title, Description and a recommendations field, but the field
				/// names differ between notes. Code that treats notes alike must still name each
				/// property explicitly.
				/// </summary>
				public static class ApplicationCrash {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ApplicationCrash.Title"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ApplicationCrash.Description"); } }

					/// <summary>
					/// This note spells the field "Recommendations", while several later notes use
					/// "Recommendatios". The key text follows each property's own spelling.
					/// </summary>
					public static string Recommendations { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ApplicationCrash.Recommendations"); } }
				}

				public static class ServerDoesNotResponse {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ServerDoesNotResponse.Title"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ServerDoesNotResponse.Description"); } }

					/// <summary>
					/// ServerDoesNotResponse carries two extra keys, RecommendationWebClient and
					/// WebClientLinkText, next to the usual fields. They resolve independently of
					/// Recommendations.
					/// </summary>
					public static string RecommendationWebClient { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ServerDoesNotResponse.RecommendationWebClient"); } }

					/// <summary>
					/// Only the link's display text is fetched here. No address or target is
					/// defined in this class.
					/// </summary>
					public static string WebClientLinkText { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ServerDoesNotResponse.WebClientLinkText"); } }

					public static string Recommendations { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ServerDoesNotResponse.Recommendations"); } }
				}

				public static class TotalMemoryOverload {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.TotalMemoryOverload.Title"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.TotalMemoryOverload.Description"); } }

					/// <summary>
					/// The key ends in "Recommendatios", matching the property. A resource entry
					/// spelled "Recommendations" for this note would not be found.
					/// </summary>
					public static string Recommendatios { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.TotalMemoryOverload.Recommendatios"); } }
				}

				public static class TotalCpuOverload {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.TotalCpuOverload.Title"); } }
					/// <summary>
					/// TotalCpuOverload and ProcessCpuOverload each add a ShortTitle key next to
					/// Title. The other notes have only Title.
					/// </summary>
					public static string ShortTitle { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.TotalCpuOverload.ShortTitle"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.TotalCpuOverload.Description"); } }

					public static string Recommendatios { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.TotalCpuOverload.Recommendatios"); } }
				}

				public static class ProcessCpuOverload {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ProcessCpuOverload.Title"); } }
					public static string ShortTitle { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ProcessCpuOverload.ShortTitle"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ProcessCpuOverload.Description"); } }

					/// <summary>
					/// ProcessCpuOverload mirrors TotalCpuOverload field for field, and only the
					/// note segment of each key differs.
					/// </summary>
					public static string Recommendatios { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ProcessCpuOverload.Recommendatios"); } }
				}

				public static class ServiceIsNotInstalled {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ServiceIsNotInstalled.Title"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ServiceIsNotInstalled.Description"); } }

					public static string Recommendatios { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ServiceIsNotInstalled.Recommendatios"); } }
				}

				public static class ArchiveQueueSize {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ArchiveQueueSize.Title"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ArchiveQueueSize.Description"); } }

					public static string Recommendatios { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ArchiveQueueSize.Recommendatios"); } }
				}

				/// <summary>
				/// ArchiveStatus defines only a Title key, with no Description or recommendations
				/// entry.
				/// </summary>
				public static class ArchiveStatus {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ArchiveStatus.Title"); } }
				}

				public static class DeviceLostConnection {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.DeviceLostConnection.Title"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.DeviceLostConnection.Description"); } }

					public static string Recommendatios { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.DeviceLostConnection.Recommendatios"); } }
				}

				public static class ServiceHasNotAnswered {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ServiceHasNotAnswered.Title"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ServiceHasNotAnswered.Description"); } }

					public static string Recommendatios { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.ServiceHasNotAnswered.Recommendatios"); } }
				}

				public static class DeviceNoAuth {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.DeviceNoAuth.Title"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.DeviceNoAuth.Description"); } }

					public static string Recommendatios { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.DeviceNoAuth.Recommendatios"); } }
				}

				/// <summary>
				/// The note segment "VideoAnalitycsServerLostConnection" appears in the key exactly
				/// as in the class name. This note has Title and Description but no recommendations
				/// key.
				/// </summary>
				public static class VideoAnalitycsServerLostConnection {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.VideoAnalitycsServerLostConnection.Title"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.VideoAnalitycsServerLostConnection.Description"); } }
				}

				/// <summary>
				/// FaceDatabaseUpdate is the last note and, like the one above, has only Title and
				/// Description.
				/// </summary>
				public static class FaceDatabaseUpdate {
					public static string Title { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.FaceDatabaseUpdate.Title"); } }

					public static string Description { get { return LocalizationManager.Instance.Translate("GUI.SelfDiagnostics.HelpfulNotes.FaceDatabaseUpdate.Description"); } }
				}
			}
		}

		/// <summary>
		/// EasyCrossCameraTracking uses compact getter formatting, but it works the same way as the
		/// rest: one fixed key per property, for example "GUI.EasyCrossCameraTracking.TrackPerson".
		/// </summary>
		public static class EasyCrossCameraTracking {
			public static string TrackPerson {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.TrackPerson");}}
			public static string TrackSelectedPerson {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.TrackSelectedPerson");}}
			public static string SelectCamera {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.SelectCamera");}}
			public static string SelectObj {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.SelectObj");}}
			public static string ShowResult {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.ShowResult");}}
			/// <summary>
			/// SelectCameraDesc is a separate key from SelectCamera, and the shared prefix does not
			/// link them in the lookup.
			/// </summary>
			public static string SelectCameraDesc{get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.SelectCameraDesc");}}
			public static string TrackingPerson{get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.TrackingPerson");}}
			public static string ZoomObj{get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.ZoomObj");}}
			public static string Close {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.Close");}}
			public static string NoMoreMatches {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.NoMoreMatches");}}
			public static string RequestAddData {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.RequestAddData");}}
			public static string ReceiveObjProcess {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.ReceiveObjProcess");}}
			public static string NoData {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.NoData");}}
			public static string EndOfArchive {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.EndOfArchive");}}
			/// <summary>
			/// The key keeps "Comfirm" as written in the property name, and ComfirmObj below does
			/// the same, so the resource entries must match that spelling.
			/// </summary>
			public static string CountOfComfirmObj {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.CountOfComfirmObj");}}
			public static string CheckedObj {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.CheckedObj");}}
			public static string ExportVideo {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.ExportVideo");}}
			public static string ShowChecked {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.ShowChecked");}}
			public static string ComfirmObj {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.ComfirmObj");}}
			public static string EmptyPlan {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.EmptyPlan");}}
			public static string FindOtherPeopleOrNext {get{return LocalizationManager.Instance.Translate("GUI.EasyCrossCameraTracking.FindOtherPeopleOrNext");}}
		}

		/// <summary>
		/// MinMaxSizeEditor exposes two keys, MinSize and MaxSize, which differ only in their first
		/// word.
		/// </summary>
		public static class MinMaxSizeEditor {
			public static string MinSize { get { return LocalizationManager.Instance.Translate("GUI.MinMaxSizeEditor.MinSize"); } }
			public static string MaxSize { get { return LocalizationManager.Instance.Translate("GUI.MinMaxSizeEditor.MaxSize"); } }
		}

		/// <summary>
		/// The Service keys resolve under "GUI.Service.". FailInstallService and
		/// FailInstallServiceAndSupportInfo are separate entries, and the second is not built from
		/// the first.
		/// </summary>
		public static class Service {
			public static string FailInstallService { get { return LocalizationManager.Instance.Translate("GUI.Service.FailInstallService"); } }
			public static string FailInstallServiceAndSupportInfo { get { return LocalizationManager.Instance.Translate("GUI.Service.FailInstallServiceAndSupportInfo"); } }
			public static string Trace { get { return LocalizationManager.Instance.Translate("GUI.Service.Trace"); } }
			/// <summary>
			/// TraceHuman is its own key and is not derived from Trace above.
			/// </summary>
			public static string TraceHuman { get {return LocalizationManager.Instance.Translate("GUI.Service.TraceHuman");} }
			public static string ConfirmFirst { get {return LocalizationManager.Instance.Translate("GUI.Service.ConfirmFirst");} }
			public static string ShowAll { get {return LocalizationManager.Instance.Translate("GUI.Service.ShowAll");} }
		}

		/// <summary>
		/// IntervalSelector gives one property per month and per weekday, with no indexed access. A
		/// caller mapping month number 3 to a name must pick March itself, for example with a
		/// switch.
		/// </summary>
		public static class IntervalSelector {
			public static string January { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.January"); } }
			public static string February { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.February"); } }
			public static string March { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.March"); } }
			public static string April { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.April"); } }
			public static string May { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.May"); } }
			public static string June { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.June"); } }
			public static string July { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.July"); } }
			public static string August { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.August"); } }
			public static string September { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.September"); } }
			public static string October { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.October"); } }
			public static string November { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.November"); } }
			public static string December { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.December"); } }
			/// <summary>
			/// The weekday keys use three-letter names declared Monday to Sunday. That order is
			/// only the declaration order and does not define which day a week starts on.
			/// </summary>
			public static string Mon { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.Mon"); } }
			public static string Tue { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.Tue"); } }
			public static string Wed { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.Wed"); } }
			public static string Thu { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.Thu"); } }
			public static string Fri { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.Fri"); } }
			public static string Sat { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.Sat"); } }
			public static string Sun { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.Sun"); } }
			/// <summary>
			/// AllNumbers, AllDays and AllMonths are separate keys that sit next to the individual
			/// day and month keys.
			/// </summary>
			public static string AllNumbers { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.AllNumbers"); } }
			public static string AllDays { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.AllDays"); } }
			public static string AllMonths { get { return LocalizationManager.Instance.Translate("GUI.IntervalSelector.AllMonths"); } }
		}

		/// <summary>
		/// ServerStatusInfo provides four status texts under "GUI.ServerStatusInfo.". Choosing
		/// which one to show is left to the caller.
		/// </summary>
		public static class ServerStatusInfo {
			public static string ServerStopped { get { return LocalizationManager.Instance.Translate("GUI.ServerStatusInfo.ServerStopped"); } }
			public static string ServerIsActive { get { return LocalizationManager.Instance.Translate("GUI.ServerStatusInfo.ServerIsActive"); } }
			public static string NonCriticalErrors { get { return LocalizationManager.Instance.Translate("GUI.ServerStatusInfo.NonCriticalErrors"); } }
			public static string CriticalErrors { get { return LocalizationManager.Instance.Translate("GUI.ServerStatusInfo.CriticalErrors"); } }
		}

		public static partial class SslCertificate {
			/// <summary>
			/// Every key in SslCertificate starts with "GUI.SslCertificate.". These getters only
			/// fetch text and take no part in checking any certificate.
			/// </summary>
			public static string AcceptCertificateHeader { get { return LocalizationManager.Instance.Translate("GUI.SslCertificate.AcceptCertificateHeader"); } }

			public static string UntrustedCertificateWarning { get { return LocalizationManager.Instance.Translate("GUI.SslCertificate.UntrustedCertificateWarning"); } }

			public static string CertificateInfo { get { return LocalizationManager.Instance.Translate("GUI.SslCertificate.CertificateInfo"); } }

			public static string CertificateIssuer { get { return LocalizationManager.Instance.Translate("GUI.SslCertificate.CertificateIssuer"); } }

			/// <summary>
			/// ValidFrom and ValidTo return label text only. Any date values shown next to them
			/// must come from the caller.
			/// </summary>
			public static string ValidFrom { get { return LocalizationManager.Instance.Translate("GUI.SslCertificate.ValidFrom"); } }

			public static string ValidTo { get { return LocalizationManager.Instance.Translate("GUI.SslCertificate.ValidTo"); } }

			public static string CertificateOwner { get { return LocalizationManager.Instance.Translate("GUI.SslCertificate.CertificateOwner"); } }

			/// <summary>
			/// This key is separate from UntrustedCertificateWarning above, even though both names
			/// start with "UntrustedCertificate".
			/// </summary>
			public static string UntrustedCertificateShouldAccept { get { return LocalizationManager.Instance.Translate("GUI.SslCertificate.UntrustedCertificateShouldAccept"); } }

			/// <summary>
			/// AcceptButton and RejectButton are the last pair in this file. Each resolves its own
			/// key, for example "GUI.SslCertificate.RejectButton".
			/// </summary>
			public static string AcceptButton { get { return LocalizationManager.Instance.Translate("GUI.SslCertificate.AcceptButton"); } }

			public static string RejectButton { get { return LocalizationManager.Instance.Translate("GUI.SslCertificate.RejectButton"); } }
		}
	}
}
