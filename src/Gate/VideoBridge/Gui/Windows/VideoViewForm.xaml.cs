/*
 * Live video window for one channel, with a window geometry saved per channel in
 * GateVideoBridgeSettings. SetRtChannel records the channel id, applies that channel's saved
 * geometry, or centres the window when there is none, and starts the live viewer.
 * UpdateWindowGeometry applies the stored geometry again for a reused window. Closing saves the
 * geometry under the current channel and disposes the viewer.
 */
using Gardalor.GUI;
using Gate.Common;
using Gate.VideoBridge.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Gate.VideoBridge.Gui.Windows
{
    /// <summary>
    /// Логика взаимодействия для VideoViewForm.xaml
    /// </summary>
    public partial class VideoViewForm
    {
        /// <summary>
        /// Guid.Empty until SetRtChannel runs; a window closed before that saves its geometry under
        /// Guid.Empty.
        /// </summary>
        private Guid _currentChannelId;

        public VideoViewForm()
        {
            InitializeComponent();

            RtViewer.Initialize(new RtViewerInitParams());
        }

        public Guid CurrentChannelId => _currentChannelId;

        public void SetRtChannel(Guid channelId, string channelName)
        {
            Title = channelName;
            _currentChannelId = channelId;

            LoadWindowGeometry(_currentChannelId);

            RtViewer.GoToChannel(_currentChannelId);
        }

        /// <summary>
        /// WindowPresenterService calls this after it may have stored new geometry for the channel,
        /// so a window that is already open moves to it.
        /// </summary>
        public void UpdateWindowGeometry()
        {
            LoadWindowGeometry(_currentChannelId);
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            SaveCurrentWindowGeometry();
            RtViewer.Dispose();
        }

        private void LoadWindowGeometry(Guid channelId)
        {
            WindowGeometry rtWindowGeometry;
            if (GateVideoBridgeSettings.Instance.TryGetWindowGeometry(channelId, out rtWindowGeometry))
            {
                Top = rtWindowGeometry.Top;
                Left = rtWindowGeometry.Left;
                Width = rtWindowGeometry.Width;
                Height = rtWindowGeometry.Height;
                return;
            }

            // The centre is computed from the current Width and Height, which come from the XAML
            // defaults or from an earlier load.
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
        }

        private void SaveCurrentWindowGeometry()
        {
            var rtWindowGeometry = new WindowGeometry(Top, Left, Width, Height);
            GateVideoBridgeSettings.Instance.SetWindowGeometry(_currentChannelId, rtWindowGeometry);
        }
    }
}
