/*
 * Pairs the settings window with its view model. The view model starts FaceDetectorMode from the
 * given settings' Mode, and the window binds to it. Clicking OK replaces the held settings with
 * new ones built from the current mode; until then GetSettings returns the object passed in.
 */
using Gardalor.Analysis;
using FaceDetector.Common;
using GUISDK.GuiEngine;
using System.Windows;
using GUISDK;
using GUISDK.Helpers;

internal sealed partial class FaceDetectorSettingsEditor : Window
{
	public FaceDetectorSettingsEditor()
	{
		InitializeComponent();
	}

	private void OKButton_Click(object sender, RoutedEventArgs e)
	{
		((FaceDetectorSettingsViewModel)DataContext).RebuildSettings();
	}
}

[View(typeof(FaceDetectorSettingsEditor))]
internal sealed class FaceDetectorSettingsViewModel : BaseViewModel
{
	public FaceDetectorSettingsViewModel(FaceDetectorSettings settings)
	{
		FaceDetectorMode = settings.Mode;
		_settings = settings;
	}

	public FdModes FaceDetectorMode
	{
		get
		{
            return NotifyPropertyGet(() => FaceDetectorMode);
        }

		set
		{
            NotifyPropertySet(() => FaceDetectorMode, value);
        }
	}

    public FaceDetectorSettings GetSettings()
    {
        return _settings;
    }

    public void RebuildSettings()
    {
        // Mode edits reach the settings returned by GetSettings only through this call.
        _settings = new FaceDetectorSettings(FaceDetectorMode);
    }

    private FaceDetectorSettings _settings;
}
