/*
 * Settings control for a scheduled face report, where the user picks face groups and whether only
 * recognized faces are shown. On construction it copies the saved flag. It then loads the
 * analyst's face groups through a remote provider tied to the first enabled channel the analyst is
 * attached to, and marks the groups already in the saved settings as selected. A failed load, or
 * one that takes over five seconds, leaves the group list empty and puts an error naming the
 * plugin on the validator. GetReportSettings turns the current selections back into a new settings
 * object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Gardalor.ScheduledReports;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.FaceDatabase;
using FaceRecognition.Common;
using FaceRecognition.Settings;
using Localization;
using GUISDK;
using GUISDK.Validators;
using Strings = Localization.Strings;
using FaceVACSPlugin.GUI;

namespace FaceRecognition.Client.ScheduledReports
{
	/// <summary>
	/// Interaction logic for ScheduledReportSettingsControl.xaml
	/// </summary>
	internal partial class ScheduledReportSettingsControl : IScheduledReportSettingsControl
	{
		private readonly IFaceContext _faceContext;
	    
		public IScheduledReportCapability Capability { get; }

		public static readonly DependencyProperty GroupsProperty = DependencyProperty
			.Register("Groups", 
				typeof(ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>), 
				typeof(ScheduledReportSettingsControl), 
				new PropertyMetadata(null));

		public ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm> Groups
		{
			get { return (ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>)GetValue(GroupsProperty); }
			set { SetValue(GroupsProperty, value); }
		}

		public static readonly DependencyProperty ShowOnlyRecognizedFacesProperty = DependencyProperty
			.Register("ShowOnlyRecognizedFaces",
				typeof (bool),
				typeof (ScheduledReportSettingsControl),
				new PropertyMetadata(false)
			);

		public bool ShowOnlyRecognizedFaces
		{
			get { return (bool)GetValue(ShowOnlyRecognizedFacesProperty); }
			set { SetValue(ShowOnlyRecognizedFacesProperty, value); }
		}

		public ScheduledReportSettingsControl(
			IFaceContext faceContext, 
			FaceRecognitionScheduledReportSettings reportSettings, 
			IScheduledReportCapability scheduledReportCapability)
		{
			InitializeComponent();
		    _faceContext = faceContext;
			Capability = scheduledReportCapability;
			ShowOnlyRecognizedFaces = reportSettings.ShowOnlyRecognizedFaces;
			// Assigned before InitGroups, so Groups is non-null and GetReportSettings can iterate
			// it even when loading fails and InitGroups never replaces it.
			Groups = new ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>();
		    InitGroups(reportSettings.Groups);
		}

		public event Action<IScheduledReportCapability> CapabilityChanged;
		public event Action SettingsChanged;
		/// <summary>
		/// Reports ready even after a failed group load; that failure shows only on the validator.
		/// </summary>
		public bool AreSettingsValid => true;

		bool IReportSettingsController.IsReady => AreSettingsValid;

		event Action IReportSettingsController.DataChanged { add { SettingsChanged += value; } remove { SettingsChanged -= value; } }

		public IScheduledReportSettings GetReportSettings()
		{
			var faceGroups = new List<FaceGroup>();
			// Only checked groups are kept, in the order of the combo items, which is the order
			// the provider returned them.
			foreach (FaceGroupComboWithCheckBoxesVm group in Groups)
			{
				if (group.IsSelected)
				{
					var selectedFaceGroup = group.Group.Group;
					faceGroups.Add(selectedFaceGroup);
				}
			}
			return new FaceRecognitionScheduledReportSettings(ShowOnlyRecognizedFaces, faceGroups);
		}

		public void SetReportPeriod(TimeSpan period)
		{
			
		}

		private void InitGroups(ICollection<FaceGroup> selectedGroups)
		{
			try
			{
				var groups = new ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>();

				var pluginToolSet = _faceContext.PluginToolSet;
			    var analystId = _faceContext.AnalystId;
				// Uses the first channel attached to this analyst that is not disabled; if there
				// is none, Guid.Empty is passed to the provider.
				var anyChannelId = pluginToolSet.ConfigReader.RootSecObjectDescription
				    .GetAllChildrenChannelDescriptions()
				    .Find(x => x.AttachedAnalysts.Contains(analystId) && !x.IsDisabled)?.Id ?? Guid.Empty;
				var databaseProvider = new FaceDatabaseRemoteProvider(analystId, pluginToolSet, anyChannelId);

				var faceGroups = new List<FaceGroup>();
				// faceGroups is replaced inside the task and read only after Wait returns true, so
				// the loop below sees the loaded list.
				var faceDatabaseTask = new Task(() =>
				{
					// Result blocks this worker thread rather than the calling thread; the caller
					// blocks only in Wait below.
					faceGroups = databaseProvider.GetGroupsAsync().Result;
				}, TaskCreationOptions.LongRunning);
				faceDatabaseTask.Start();
				// Waits at most five seconds; on timeout the load is reported as an error.
				// A fault inside the task is rethrown by Wait and reported the same way.
				if (!faceDatabaseTask.Wait(TimeSpan.FromSeconds(5)))
				{
					throw new TimeoutException();
				}

				foreach (var faceGroup in faceGroups)
				{
					// Selection depends on how FaceGroup compares for equality in Contains.
					var isSelected = selectedGroups.Contains(faceGroup);
					groups.Add(new FaceGroupComboWithCheckBoxesVm(faceGroup, isSelected, BrushColorIntConverterHelper.GetColorFromInt(faceGroup.Color)));
				}

				Groups = groups;
                
				GroupsValidator.ValidationStatus = ValidationStatus.Successful;
				GroupsValidator.ValidationMessage = string.Empty;
			}
			catch (Exception)
			{
				GroupsValidator.ValidationStatus = ValidationStatus.Error;

				//Сообщаем пользователею о том, что нет соединения с плагином
				var pluginName = GetPluginNameById(_faceContext.AnalystId);
				GroupsValidator.ValidationMessage = string.Format(
					Strings.FaceRecognitionPlugin.Reports.ScheduledReportGroupsError,
					pluginName);
			}
		}

		/// <summary>
		/// Maps the analyst id to a localized plugin title for the error message; any other id
		/// yields the fixed text "Unknown plugin".
		/// </summary>
		private static string GetPluginNameById(Guid id)
		{
			if (id == Guid.Parse("F5F3730A-715B-402D-A660-EAAE2832A613"))
			{
				return Strings.FaceRecognitionPlugin.Reports.TitleComplete;
			}
			if (id == Guid.Parse("5E779E1C-6AC9-4561-A004-1F4B11760B31"))
			{
				return Strings.FaceRecognitionPlugin.Reports.TitleLight;
			}
			if (id == Guid.Parse("BB3B38A2-22D4-41B1-A577-32F2CF109F2B"))
			{
				return Strings.Plugins.FaceRecognitionVisitorStatistics.PluginName;
			}
			return "Unknown plugin";
		}
	}
}
