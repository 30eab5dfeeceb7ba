/*
 * Keeps process-wide static references to the channel and multi-server config readers and to the
 * tray icon, and shows a localized "configuration changed" balloon tip from that icon. The tip is
 * queued on the WPF application dispatcher with BeginInvoke, so the caller returns at once and the
 * icon is used only from the dispatcher's thread.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Gardalor.Config;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Helpers;
using Gate.Common;
using Gate.VideoBridge.Common;

namespace Gate.VideoBridge.Gui
{
    internal class Kostyl
    {
        public static IChannelsConfigReader ChannelsConfigReader;

        public static IMultiServerConfigReader MultiServerConfigReader;
        public static NotifyIcon TrayIcon;

        public static void ShowConfigurationChangedBalloonTip()
        {
            Action showBalloonTip = () =>
            {
                try
                {
                    TrayIcon.BalloonTipText = Localization.Strings.Plugins.Integration.Gate.GateVideoBridge.TrayContextMenu.ConfigurationChangedBalloonTip;
                    TrayIcon.ShowBalloonTip(1000);
                }
                catch (Exception ex)
                {
                    // Any failure, including a TrayIcon that was never assigned, is logged with an
                    // empty message instead of escaping into the dispatcher.
                    LogWrapper.Error(ex, string.Empty);
                }
            };
            System.Windows.Application.Current.Dispatcher.BeginInvoke(showBalloonTip, Gardalor.SDKCommon.DefaultPluginDispatcherPriority, null);
        }
    }
}
