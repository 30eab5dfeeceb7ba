/*
 * Service that opens live and archive video windows in response to requests that name a server,
 * port and camera index. TryGetChannelId maps the request to a channel id; an optional geometry is
 * corrected and stored in GateVideoBridgeSettings before the window reads it. Live windows are
 * kept one per channel in a dictionary, and each removes itself when it closes. There is at most
 * one archive window, and it is reused while visible. Every show hands the window and the observer
 * process id to WindowClosingSynchronizer.
 */
using Gardalor.Config;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Gate.Common;
using Gate.VideoBridge.Common;
using Gate.VideoBridge.Gui.Windows;
using static Localization.Strings.Plugins.Integration.Gate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using ArchiveViewerSettings = Gardalor.GUI.ArchiveViewerSettings;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;

namespace Gate.VideoBridge.Services
{
    /// <summary>
    /// Single instance mode makes one object serve every call, so the window dictionary and the
    /// archive form are shared across all requests.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class WindowPresenterService : IWindowPresenterService
    {
        /// <summary>
        /// Not cleared when the form closes; ShowArchiveWindowInternal checks IsVisible, so a
        /// closed form is replaced by a new one.
        /// </summary>
        private ArchiveVideoViewForm _archiveVideoViewForm;

        private readonly RtChannelsProvider _rtChannelsProvider;
        private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
        private readonly IArchiveIntervalsProvider _archiveIntervalsProvider;
        private readonly IChannelsConfigReader _channelsConfigReader;
        private readonly IMultiServerConfigReader _multiServerConfigReader;

        private readonly Dictionary<Guid, VideoViewForm> _activeRealTimeWindows = new Dictionary<Guid, VideoViewForm>();
        private readonly WindowClosingSynchronizer _windowClosingSynchronizer = new WindowClosingSynchronizer();
        private readonly WindowGeometryCorrector _windowGeometryCorrector = new WindowGeometryCorrector();

        public WindowPresenterService(RtChannelsProvider rtChannelsProvider,
            IArchiveFramesReceiverFabric archiveFramesReceiverFabric,
            IChannelsConfigReader channelsConfigReader,
            IMultiServerConfigReader multiServerConfigReader,
            IArchiveIntervalsProvider archiveIntervalsProvider)
        {
            _rtChannelsProvider = rtChannelsProvider;
            _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
            _channelsConfigReader = channelsConfigReader;
            _multiServerConfigReader = multiServerConfigReader;
            _archiveIntervalsProvider = archiveIntervalsProvider;
        }

        /// <summary>
        /// The corrected geometry is stored under the channel before the overload below runs, so a
        /// new window picks it up in SetRtChannel and a reused one in UpdateWindowGeometry;
        /// exceptions are logged, not rethrown.
        /// </summary>
        public void ShowRealTimeWindow(WindowGeometry windowGeometry, CameraInfo cameraInfo, int observerProcessId)
        {
            try
            {
                Guid channelId;
                if (!TryGetChannelId(cameraInfo, out channelId))
                {
                    // TryGetChannelId has already logged the reason, so an unknown server or
                    // camera simply ends the request.
                    return;
                }

                if (windowGeometry != null)
                {
                    WindowGeometry accurateWindowGeometry = _windowGeometryCorrector.GetAccurateWindowGeometry(windowGeometry);
                    GateVideoBridgeSettings.Instance.SetWindowGeometry(channelId, accurateWindowGeometry);
                }

                ShowRealTimeWindow(channelId, observerProcessId); 
            }
            catch (Exception ex)
            {
                LogWrapper.Error(ex, string.Format("Error while trying to show a realtime video window. Server={0}, Port={1}, Camera index={2}.",
                    cameraInfo.ServerAddress, cameraInfo.ServerPort, cameraInfo.CameraIndex));
            }
        }

        public void ShowRealTimeWindow(Guid channelId, int observerProcessId)
        {
            GUISDK.Helpers.Invoking.InvokeIfRequired(() =>
            {
                VideoViewForm window;
                if (_activeRealTimeWindows.TryGetValue(channelId, out window))
                {
                    // A visible window for the channel is reused: it is bound to the new observer
                    // process, restored from minimized, moved to the stored geometry and brought
                    // to the front.
                    if (window.IsVisible)
                    {
                        _windowClosingSynchronizer.SynchronizeClosing(window, observerProcessId);
                        window.WindowState = WindowState.Normal;
                        window.UpdateWindowGeometry();
                        window.Activate();
                        return;
                    }

                    // A stale hidden window is unsubscribed before its entry is removed, so
                    // closing it later cannot remove the new window that will be stored under the
                    // same channel id.
                    window.Closing -= OnRealTimeWindowClosing;
                    _activeRealTimeWindows.Remove(channelId);
                }

                window = new VideoViewForm();
                // Subscribed before the window is added, so any later close removes the entry.
                window.Closing += OnRealTimeWindowClosing;
                _activeRealTimeWindows.Add(channelId, window);

                _windowClosingSynchronizer.SynchronizeClosing(window, observerProcessId);

                // The window is already in the dictionary here; if the channel lookup throws, the
                // entry stays but is never shown, and the next request sees IsVisible false and
                // replaces it.
                RealTimeCameraChannel rtChannel = _rtChannelsProvider.GetRealTimeCameraChannel(channelId);
                window.SetRtChannel(channelId, rtChannel.Name);
                window.Show();
            });
        }

        public void ShowArchiveWindow(WindowGeometry windowGeometry,
            CameraInfo cameraInfo,
            DateTime archiveStartTimeUtc, int observerProcessId)
        {
            try
            {
                Guid channelId;
                if (!TryGetChannelId(cameraInfo, out channelId))
                {
                    return;
                }

                // Archive geometry goes into the single shared ArchiveWindowGeometry setting, not
                // a per-channel one.
                if (windowGeometry != null)
                {
                    WindowGeometry accurateWindowGeometry = _windowGeometryCorrector.GetAccurateWindowGeometry(windowGeometry);
                    GateVideoBridgeSettings.Instance.ArchiveWindowGeometry = accurateWindowGeometry;
                }

                ShowArchiveWindowInternal(channelId, archiveStartTimeUtc, observerProcessId);
            }
            catch (Exception ex)
            {
                LogWrapper.Error(ex, string.Format("Error while trying to show an archive video window. Server={0}, Port={1}, Camera index={2}.",
                    cameraInfo.ServerAddress, cameraInfo.ServerPort, cameraInfo.CameraIndex));
            }
        }

        public void CloseAllWindows()
        {
            GUISDK.Helpers.Invoking.InvokeIfRequired(() =>
            {
                _archiveVideoViewForm?.Close();

                // Closing raises the closing handler, which removes the window from this
                // dictionary; the loop walks a copy, so that removal does not break it.
                foreach (VideoViewForm window in _activeRealTimeWindows.Values.ToList())
                {
                    window.Close();
                }

                // Empties the dictionary even for a window whose close was cancelled, since that
                // window's handler had already removed itself and its entry.
                _activeRealTimeWindows.Clear();
            });
        }

        /// <summary>
        /// The server only has to exist in the client configuration; the channel is then found by
        /// camera index alone in GateVideoBridgeSettings.CameraIndexes. For example, with {A:1,
        /// B:3} and index 3 the result is B; if two ids share an index, the first in enumeration
        /// order wins.
        /// </summary>
        private bool TryGetChannelId(CameraInfo cameraInfo, out Guid channelId)
        {
            channelId = default(Guid);

            SecServer secServer = ClientConfigWrapper.ClientCmnConfig.GetServer(cameraInfo.ServerAddress, cameraInfo.ServerPort);
            if (secServer == null)
            {
                LogWrapper.Error(string.Format("Could not handle a message from Observer. A server {0}:{1} is not found in a configuration.",
                    cameraInfo.ServerAddress, cameraInfo.ServerPort));
                return false;
            }

            Dictionary<Guid, int> cameraIndexes = GateVideoBridgeSettings.Instance.CameraIndexes;

            if (!cameraIndexes.ContainsValue(cameraInfo.CameraIndex))
            {
                LogWrapper.Error(string.Format("Could not handle a message from Observer. A server {0}:{1} does not contain a channel #{2}.",
                    cameraInfo.ServerAddress, cameraInfo.ServerPort, cameraInfo.CameraIndex));
                return false;
            }

            // First cannot throw here, because ContainsValue already confirmed that a match
            // exists.
            KeyValuePair<Guid, int> foundPair = cameraIndexes.First(cameraIdIndexPair => cameraIdIndexPair.Value == cameraInfo.CameraIndex);
            channelId = foundPair.Key;
            return true;
        }

        private void OnRealTimeWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var window = (VideoViewForm)sender;
            // Unsubscribing first means each window removes its entry at most once, even if its
            // close is attempted again.
            window.Closing -= OnRealTimeWindowClosing;

            if (_activeRealTimeWindows.ContainsKey(window.CurrentChannelId))
            {
                _activeRealTimeWindows.Remove(window.CurrentChannelId);
            }
        }

        private void ShowArchiveWindowInternal(Guid channelId, DateTime archiveStartTimeUtc, int observerProcessId)
        {
            GUISDK.Helpers.Invoking.InvokeIfRequired(() =>
            {
                // The channel is looked up before either branch, and its name becomes the window
                // title in both.
                RealTimeCameraChannel rtChannel = _rtChannelsProvider.GetRealTimeCameraChannel(channelId);

                if (_archiveVideoViewForm != null && _archiveVideoViewForm.IsVisible)
                {
                    _windowClosingSynchronizer.SynchronizeClosing(_archiveVideoViewForm, observerProcessId);
                    _archiveVideoViewForm.UpdateChannel(channelId, rtChannel.Name, archiveStartTimeUtc);
                    _archiveVideoViewForm.WindowState = WindowState.Normal;
                    _archiveVideoViewForm.Activate();
                    return;
                }

                // Each new archive window gets its own frames receiver, built from the injected
                // factory and config readers.
                var framesReceiver = new ArchiveIntervalsAndFramesReceiver(
                    _archiveFramesReceiverFabric, _channelsConfigReader, _multiServerConfigReader, null);
                var archiveViewerSettings = new ArchiveViewerSettings(framesReceiver);

                _archiveVideoViewForm = new ArchiveVideoViewForm(archiveViewerSettings, _archiveIntervalsProvider);
                _windowClosingSynchronizer.SynchronizeClosing(_archiveVideoViewForm, observerProcessId);
                // SetChannel applies the stored archive geometry, which may have just been written
                // by ShowArchiveWindow, before the form is shown.
                _archiveVideoViewForm.SetChannel(channelId, rtChannel.Name, archiveStartTimeUtc);
                _archiveVideoViewForm.Show();
            });
        }
    }
}
