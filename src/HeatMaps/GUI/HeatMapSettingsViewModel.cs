/*
 * Copies the save flag from the channel settings, and the unload period and path from the general
 * settings, into local fields that bindable properties expose with change notification. Edits stay
 * in these fields until the SaveSettings command writes them into the same two settings objects,
 * which GetGeneralSettings and GetChannelSettings then return. When either settings argument is
 * null, a new default instance takes its place, so both getters and the save command always have
 * an object to work with.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Input;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;
using GUISDK.Controls;
using HeatMaps.Logic;
using Localization;
using Strings = Localization.Strings;

namespace HeatMaps.GUI
{
    /// <summary>
    /// ViewModel окна настроек карты плотности.
    /// </summary>
    public class HeatMapSettingsViewModel : INotifyPropertyChanged
    {
        private bool _isNastroykiSokhranenie;
        private PeopleCountingReportPeriodDuration _sohranenieNastroekPeriodZagruzki;
        private string _sohranenieNastroekPut;
        private readonly HeatMapChannelSpecificSettings _nastroykiZonyParam;
        private readonly HeatMapGeneralSettings _nastroykiModulyParam;
        private readonly Guid _idModulya;
        private ICommand _opredelitKatalog;
        private ICommand _sokhranitNastroyki;


        public HeatMapSettingsViewModel(Guid o, HeatMapChannelSpecificSettings s, HeatMapGeneralSettings x)
        {
            // Replacing null here keeps SokhranenieNastroek and both getters from dereferencing
            // null later.
            if (s == null) s = new HeatMapChannelSpecificSettings();
            if (x == null) x = new HeatMapGeneralSettings();
         
            _idModulya = o;
            _isNastroykiSokhranenie = s.IsSaveHMData;
            _sohranenieNastroekPeriodZagruzki = x.SaveHMDataUnloadPeriod;
            _sohranenieNastroekPut = x.PathToSavedHMData;
            _nastroykiZonyParam = s;
            _nastroykiModulyParam = x;
        }
        public bool IsSaveHMData
        {
            get { return _isNastroykiSokhranenie; }
            set
            {
                // Notification is raised only on an actual change, so rebinding the same value
                // does not trigger updates. The same pattern holds for the two properties below.
                if (_isNastroykiSokhranenie != value)
                {
                    _isNastroykiSokhranenie = value;
                    OnPropertyChanged("IsSaveHMData");
                }
            }
        }

        public PeopleCountingReportPeriodDuration SaveHMDataUnloadPeriod
        {
            get { return _sohranenieNastroekPeriodZagruzki; }
            set
            {
                if (_sohranenieNastroekPeriodZagruzki != value)
                {
                    _sohranenieNastroekPeriodZagruzki = value;
                    OnPropertyChanged("SaveHMDataUnloadPeriod");
                }
            }
        }

        public string PathToSavedHMData
        {
            get { return _sohranenieNastroekPut; }
            set
            {
                if (_sohranenieNastroekPut != value)
                {
                    _sohranenieNastroekPut = value;
                    OnPropertyChanged("PathToSavedHMData");
                }
            }
        }

        /// <summary>
        /// Команда выбора папки для сохранения данных.
        /// </summary>
        public ICommand ChooseDirToSaveHMData
        {
            // The command is created on first access and cached, so bindings always get the same
            // instance.
            get { return _opredelitKatalog ?? (_opredelitKatalog = new RelayCommand(OpredelitKatalog)); }
        }

        private void OpredelitKatalog(object o)
        {
            var fbd = new FolderBrowserDialog();

            // If the dialog is cancelled, the path is left unchanged; setting it through the
            // property raises the change notification.
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                PathToSavedHMData = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// Команда сохранения настроек.
        /// </summary>
        public ICommand SaveSettings
        {
            get { return _sokhranitNastroyki ?? (_sokhranitNastroyki = new RelayCommand(SokhranenieNastroek)); }
        }

        /// <summary>
        /// Only this command copies the edited values into the settings objects; until it runs,
        /// those objects keep the values from construction.
        /// </summary>
        private void SokhranenieNastroek(object o)
        {
            _nastroykiZonyParam.IsSaveHMData = IsSaveHMData;
            _nastroykiModulyParam.PathToSavedHMData = PathToSavedHMData;
            _nastroykiModulyParam.SaveHMDataUnloadPeriod = SaveHMDataUnloadPeriod;
        }

        #region Реализация INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The string passed must match the property name exactly, or bound views will not refresh.
        /// </summary>
        public void OnPropertyChanged(string o)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(o));
        }

        #endregion

        public HeatMapGeneralSettings GetGeneralSettings()
        {
            return _nastroykiModulyParam;
        }

        public HeatMapChannelSpecificSettings GetChannelSettings()
        {
            return _nastroykiZonyParam;
        }
    }
}
