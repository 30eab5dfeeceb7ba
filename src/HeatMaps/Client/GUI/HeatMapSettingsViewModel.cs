/*
 * Edits heat map settings for one device channel, plus the general settings, through bindable
 * properties and commands. The constructor copies values from the two settings objects into the
 * properties. User edits change only the properties until the save command writes them back into
 * those same objects, which GetGeneralSettings and GetChannelSettings then hand to the caller.
 * Other commands pick a folder for saved data and open a modal window hosting a plans view that is
 * built once in the constructor.
 */
using Gardalor.Analysis.TrackerNS;
using Gardalor.Analysis;
using GUISDK.Helpers;
using Gardalor;
using GUISDK;
using Localization;
using Gardalor.GUI;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using HeatMaps.Logic;
using GUISDK.Controls;
using System.Windows.Forms;
using HeatMaps.Client;
using HeatMaps.Common;

namespace HeatMaps.Client.GUI
{
    public class HeatMapSettingsViewModel : BaseViewModel
    {
        [InjectableField]
        private readonly IUserInteractiveService _userInteractiveService;

        private readonly HeatMapChannelSpecificSettings _channelSettings;
        private readonly HeatMapGeneralSettings _generalSettings;
        private readonly Guid _deviceGuid;
        private PlanSettingsView _plansView;
        private ICommand _chooseDirCommand;
        private ICommand _saveSettingsCommand;
        private ICommand _openPlansCommand;

        /// <summary>
        /// Null settings arguments are replaced by default instances, so the properties and Save
        /// always have objects to read from and write to.
        /// </summary>
        public HeatMapSettingsViewModel(Guid deviceGuid, HeatMapChannelSpecificSettings hmChannelSettings, HeatMapGeneralSettings hmGenSettings, ISettingsHost settingsEngine)
        {
            if (hmChannelSettings == null)
            {
                hmChannelSettings = new HeatMapChannelSpecificSettings();
            }

            if (hmGenSettings == null)
            {
                hmGenSettings = new HeatMapGeneralSettings();
            }

            _plansView = new PlanSettingsView(settingsEngine, _userInteractiveService);

            _deviceGuid = deviceGuid;
            // The properties are filled from the settings so the view starts with the stored
            // values; the settings objects themselves are kept and are changed only in Save.
            IsSaveHMData = hmChannelSettings.IsSaveHMData;
            DecayTime = hmChannelSettings.DecayTime;
            SaveHMDataUnloadPeriod = hmGenSettings.SaveHMDataUnloadPeriod;
            PathToSavedHMData = hmGenSettings.PathToSavedHMData;

            _channelSettings = hmChannelSettings; 
            _generalSettings = hmGenSettings;
        }

        public bool IsSaveHMData
        {
            get { return NotifyPropertyGet(() => IsSaveHMData); }
            set { NotifyPropertySet(() => IsSaveHMData, value); }
        }

        public PeopleCountingReportPeriodDuration
            SaveHMDataUnloadPeriod
        {
            get
            {
                return NotifyPropertyGet(() => SaveHMDataUnloadPeriod);
            }
            set
            {
                NotifyPropertySet(() => SaveHMDataUnloadPeriod, value
                    );
            }
        }

        public string PathToSavedHMData
        {
         get {  return NotifyPropertyGet(() => PathToSavedHMData); }
            set { NotifyPropertySet(() => PathToSavedHMData, value); }
        }

        public HeatMapDecayTime DecayTime
        {
            get { return NotifyPropertyGet(() => DecayTime); }
            set { NotifyPropertySet(() => DecayTime, value); }
        }

        public ICommand ChooseDirToSaveHMData
        {
            // The command is created on first read, and the same instance is returned on every
            // later read.
            get { return _chooseDirCommand ?? (_chooseDirCommand= new RelayCommand((d) => ChooseDir(d))); }
        }

        /// <summary>
        /// If the dialog is cancelled, the path is left unchanged.
        /// </summary>
        void ChooseDir(object d)
        {
            var folderDialog = new FolderBrowserDialog();
           if(folderDialog.ShowDialog() == DialogResult.OK)
           {
               PathToSavedHMData = folderDialog.SelectedPath;
           }
        }

        public ICommand SaveSettings
        {
            get { return _saveSettingsCommand ?? (_saveSettingsCommand = new RelayCommand((d) => Save(d))); }
        }

        /// <summary>
        /// Writes back into the objects passed to the constructor, or the defaults made there, so
        /// callers holding those references see the new values; this method does not persist them
        /// anywhere else.
        /// </summary>
        void Save(object d)
        {
            _channelSettings.IsSaveHMData = IsSaveHMData;
            _channelSettings.DecayTime = DecayTime;
            _generalSettings.PathToSavedHMData = PathToSavedHMData;
            _generalSettings.SaveHMDataUnloadPeriod = SaveHMDataUnloadPeriod;


        }

        public ICommand OpenPlans
        {
            get { return _openPlansCommand ?? (_openPlansCommand = new RelayCommand((d) => OpenPlansWindow(d))); }
        }

        void OpenPlansWindow(object d)
        {
            // The window has no owner and opens centred on screen at its minimum size of 980 by
            // 720.
            var w = new McStyledWindow()
            {
                ResizeMode = ResizeMode.CanResizeWithGrip,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                MinWidth = 980,
                MinHeight = 720,
                Width = 980,
                Height = 720,
                Content = _plansView,
                Title = Strings.Configurator.PlansEditor.RootPlan,
                Owner = null,
            };

            // ShowDialog blocks until the window closes. Clearing Content afterwards detaches the
            // shared plans view from the closed window, so a new window can host it the next time.
            w.ShowDialog();
            w.Content = null;
        }

         /// <summary>
         /// Returns the stored instance, which reflects the user's edits only after Save has run.
         /// </summary>
         public HeatMapGeneralSettings GetGeneralSettings()
        {
            return _generalSettings;
        }

        public HeatMapChannelSpecificSettings GetChannelSettings ()
        {
            return _channelSettings;
        }
    }
}
