namespace PlateRecognition.Client.Report
{
    // The car reports' settings and presentation, made anew for the current catalogue context (at the start and
    // whenever the settings switch to another database: Reinitialize).
    partial class VitCarReport
    {
        private void CreateSettingsReport()
        {
            if (_carReportSettingsVm != null)
            {
                _carReportSettingsVm.ReportChanging -= Reinitialize;
            }
            _carReportSettingsVm = new CarReportSettingsVm();
            _carReportSettingsVm.Initialize(_carContext);
            _carReportSettingsVm.ReportChanging += Reinitialize;
            _carReportSettingsVm.ShouldStartBuildReport += () => BuildReport();
            _carReportSettings = new CarReportSettings { DataContext = _carReportSettingsVm };
            _carReportSettings.InitializeChannelTree(_carContext);
            _carReportPresentation = new CarReportPresentation(_carContext, _reportFullScreenController, _pluginToolSet);
            _carReportPresentation.SearchFinished += RaiseSuccesCompletedSync;
        }
    }

    partial class LannoNialCarReport
    {
        private void CreateSettingsReport()
        {
            if (_carReportSettingsVm != null)
            {
                _carReportSettingsVm.ReportChanging -= Reinitialize;
            }
            _carReportSettingsVm = new CarReportSettingsVm();
            _carReportSettingsVm.Initialize(_carContext);
            _carReportSettingsVm.ReportChanging += Reinitialize;
            _carReportSettingsVm.ShouldStartBuildReport += () => BuildReport();
            _carReportSettings = new CarReportSettings { DataContext = _carReportSettingsVm };
            _carReportSettings.InitializeChannelTree(_carContext);
            _carReportPresentation = new CarReportPresentation(_carContext, _reportFullScreenController, _pluginToolSet);
            _carReportPresentation.SearchFinished += RaiseSuccesCompletedSync;
        }
    }
}
