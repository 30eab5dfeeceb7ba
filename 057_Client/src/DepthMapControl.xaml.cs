/*
 * Holds the depth map options for a settings view and exposes them as commands. Each command is
 * created on first read and sends its click to a private handler. The folder command asks the user
 * for a folder and stores it. The stop and start commands pass the click on to Action fields that
 * the owner assigns. The drawing control only starts playback of a channel in its viewer.
 */
using System;
using System.Windows.Controls;
using GUISDK.Helpers;

class DepthMapSettingsViewModel: BaseViewModel
{
    /// <summary>
    /// The default opacity of 180 lies within the byte range of 0 to 255.
    /// </summary>
    public byte DepthMapOpacity { get; set; } = 180;
    public string DepthMapSavePath { get; set; }
    public bool ShouldSaveDepthMap { get; set; }
    public bool ShouldShowCutMap { get; set; }

    /// <summary>
    /// The command is built on the first read, and that same instance is returned on every later
    /// read.
    /// </summary>
    public System.Windows.Input.ICommand PathChangeCommand
    {
        get { return _pathChangeCommand ?? (_pathChangeCommand = new GUISDK.Controls.RelayCommand(PathChange)); }
    }

    public System.Windows.Input.ICommand StopDebugCommand
    {
        get { return stopDebugCommand ?? (stopDebugCommand = new GUISDK.Controls.RelayCommand(StopDebug)); }
    }

    public System.Windows.Input.ICommand StartDepthMapRecieveCommand
    {
        get { return startDepthMapRecieveCommand ?? (startDepthMapRecieveCommand = new GUISDK.Controls.RelayCommand(StartDepthMapRecieve)); }
    }

    private GUISDK.Controls.RelayCommand _pathChangeCommand;
    private GUISDK.Controls.RelayCommand stopDebugCommand;
    private GUISDK.Controls.RelayCommand startDepthMapRecieveCommand;
    /// <summary>
    /// The owner should assign these callbacks before the commands run. While a callback is null,
    /// its command does nothing.
    /// </summary>
    public Action StopDebugCallback;
    public Action StartDepthMapReceiveCallback;

    /// <summary>
    /// If the dialog is cancelled, DepthMapSavePath keeps its old value. Otherwise the chosen
    /// folder is created if it does not exist, and then it is stored.
    /// </summary>
    private void PathChange(object c)
    {
        using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
        {
            System.Windows.Forms.DialogResult dialogResult = dialog.ShowDialog();

            if (dialogResult != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            if (dialog.SelectedPath != null)
            {
                System.IO.Directory.CreateDirectory(dialog.SelectedPath);
            }

            this.DepthMapSavePath = dialog.SelectedPath;
        }
    }

    private void StopDebug(object c)
    {
        StopDebugCallback?.Invoke();
    }

    private void StartDepthMapRecieve(object c)
    {
        StartDepthMapReceiveCallback?.Invoke();
    }
}


/// <summary>
/// Interaction logic for DrawingControl.xaml
/// </summary>
public sealed partial class LineDrawingControl : UserControl
{
    public LineDrawingControl()
    {
        this.InitializeComponent();
    }
    
    /// <summary>
    /// The channel id goes straight to RtViewer, which plays that channel's video behind the drawn
    /// segment.
    /// </summary>
    public void PlayVideo(Guid channelId)
    {
        this.RtViewer.Play(channelId);
    }
}
