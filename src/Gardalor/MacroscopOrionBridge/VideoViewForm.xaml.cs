/*
 * Window that shows one camera channel and switches between a live viewer and an archive viewer.
 * The constructor centres the window on the primary screen and initialises both viewers, and the
 * archive viewer gets settings built from a VMSdkWorker. SetRtChannel must run before either
 * switch handler, because both read the channel id from the current channel. On close, both
 * viewers are disposed and SyncThread is told that the channel's monitor has closed. That close
 * handling runs only if a channel was set.
 */
using Gardalor.Config;
using Gardalor.GUI;
using Gardalor.MacroscopSDK;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// Логика взаимодействия для VideoViewForm.xaml
    /// </summary>
    public partial class VideoViewForm : Window
    {
        #region VisualInterface

        public VideoViewForm(ArchiveFramesReceiverFabric archiveFramesReceiverFabric, IChannelsConfigReader channelsConfigReader, IMultiServerConfigReader multiServerConfigReader)
        {
            InitializeComponent();

            var sdkWorkerSource = new VMSdkWorker(archiveFramesReceiverFabric, channelsConfigReader, multiServerConfigReader, null);
            var arcSettings = new ArchiveViewerSettings(sdkWorkerSource);
            // Uses the window's Width and Height, which are set before this line runs. For
            // example, a 1920-wide screen and an 800-wide window give Left = (1920 − 800) / 2 =
            // 560.
            this.Left = (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
            this.Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;

            this.RtViewer.Initialize(new RtViewerInitParams());
            this.ArcViewer.Initialize(new ArchiveViewerInitParams());
            this.ArcViewer.ApplySettings(arcSettings);
        }

        #endregion VisualInterface

        #region Realtime

        private RealTimeCameraChannel _currentChannel = null;

        public RealTimeCameraChannel CurrentChannel
        {
            get { return _currentChannel; }
            set { _currentChannel = value; }
        }

        public void SetRtChannel(RealTimeCameraChannel channel)
        {
            this.Title = channel.Name;

            _currentChannel = channel;
            this.RtViewer.GoToChannel(_currentChannel.ChannelId);
        }

        #endregion Realtime
        
        #region Components

        /// <summary>
        /// Negative, so SwitchToArchive starts archive playback 20 seconds before the current UTC
        /// time.
        /// </summary>
        private const int ArchiveStartPlayOffsetSecs = -20;

        private void Window_Closed(object sender, EventArgs e)
        {
            // Skips cleanup when no channel was ever assigned. Setting the field to null
            // afterwards means a second Closed call does nothing.
            if (_currentChannel != null)
            {
                this.RtViewer.Dispose();
                this.ArcViewer.Dispose();

                SyncThread.Instance.OnMonitorClosed(_currentChannel.ChannelId);
                _currentChannel = null;
            }
        }

        private void SwitchToArchive(object sender, RoutedEventArgs e)
        {
            this.RtViewer.Visibility = Visibility.Collapsed;
            this.RtViewer.ClearViewer();

            var startTime = DateTime.UtcNow.AddSeconds(ArchiveStartPlayOffsetSecs);

            this.ArcViewer.GoToChannel(_currentChannel.ChannelId, startTime);
            this.ArcViewer.Visibility = Visibility.Visible;
        }

        private void SwitchToRealTime(object sender, RoutedEventArgs e)
        {
            this.ArcViewer.Visibility = Visibility.Collapsed;
            this.ArcViewer.StopAction(true);

            this.RtViewer.Visibility = Visibility.Visible;
            this.RtViewer.GoToChannel(_currentChannel.ChannelId);
        }
        #endregion Components
    }
}
