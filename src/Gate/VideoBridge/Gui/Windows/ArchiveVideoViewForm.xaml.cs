/*
 * Archive playback window for one channel at a time, with a single window geometry that all
 * channels share in GateVideoBridgeSettings. The constructor sets up the archive viewer with the
 * intervals provider and settings. SetChannel or UpdateChannel then applies the saved geometry and
 * moves the viewer to the channel and start time. Closing saves the current geometry and disposes
 * the viewer.
 */
using System;
using System.Windows;
using Gardalor.GUI;
using Gate.Common;
using Gate.VideoBridge.Common;

namespace Gate.VideoBridge.Gui.Windows
{
    public partial class ArchiveVideoViewForm
    {
        public ArchiveVideoViewForm(VideoViewerSettings archiveViewerSettings, IArchiveIntervalsProvider archiveIntervalsProvider)
        {
            InitializeComponent();

            var archiveViewerInitParams = new ArchiveViewerInitParams { ArchiveIntervalsProvider = archiveIntervalsProvider };

            ArchiveViewer.Initialize(archiveViewerInitParams);
            ArchiveViewer.ApplySettings(archiveViewerSettings);

            // Centres the window on the primary screen by default; LoadWindowGeometry later
            // overrides this when a saved geometry exists.
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
        }

        public void SetChannel(Guid channelId, string channelName, DateTime archiveStartTimeUtc)
        {
            // UpdateChannel loads the geometry again, so a first show applies the saved geometry
            // twice.
            LoadWindowGeometry();
            UpdateChannel(channelId, channelName, archiveStartTimeUtc);
        }

        public void UpdateChannel(Guid channelId, string channelName, DateTime archiveStartTimeUtc)
        {
            Title = channelName;

            LoadWindowGeometry();

            ArchiveViewer.GoToChannel(channelId, archiveStartTimeUtc);
        }

        private void LoadWindowGeometry()
        {
            WindowGeometry archiveWindowGeometry = GateVideoBridgeSettings.Instance.ArchiveWindowGeometry;
            // With no saved geometry, the window keeps its current position, which is the centred
            // one on first show.
            if (archiveWindowGeometry == null)
            {
                return;
            }

            Top = archiveWindowGeometry.Top;
            Left = archiveWindowGeometry.Left;
            Width = archiveWindowGeometry.Width;
            Height = archiveWindowGeometry.Height;
        }

        private void SaveCurrentWindowGeometry()
        {
            var archiveWindowGeometry = new WindowGeometry(Top, Left, Width, Height);
            GateVideoBridgeSettings.Instance.ArchiveWindowGeometry = archiveWindowGeometry;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Geometry is saved before the viewer is disposed; the next archive window for any
            // channel opens with it.
            SaveCurrentWindowGeometry();
            ArchiveViewer.Dispose();
        }
    }
}
