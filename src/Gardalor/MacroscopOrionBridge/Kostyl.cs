using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Gardalor.Config;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// The bridge program's shared pieces (set by AppConstructor): the configuration readers, the tray icon with its
    /// channels submenu (an item a channel, opening the channel's monitor) and the sync thread's status, shown in a
    /// balloon of the tray icon when it changes, while ShowCurrentStatus and the pop-up setting allow.
    /// </summary>
    internal static class Kostyl
    {
        private static readonly Dictionary<SyncThreadStatus, string> StatusTexts = new Dictionary<SyncThreadStatus, string>
        {
            { SyncThreadStatus.Initialization, "Инициализация" },
            { SyncThreadStatus.GettingConfiguration, "Получение конфигурации" },
            { SyncThreadStatus.EstablishInfoChannels, "Установление инфо-каналов" },
            { SyncThreadStatus.WaitingForSettings, "Ожидание настройки привязок камер" },
            { SyncThreadStatus.ConnectingToOrion, "Подключение к АРМ \"Орион\"" },
            { SyncThreadStatus.Active, "Работает" },
            { SyncThreadStatus.OrionIsDown, "АРМ \"Орион\" недоступен" },
            { SyncThreadStatus.Shutdowning, "Остановка" },
            { SyncThreadStatus.ConfigurationChanged, "Изменилась конфигурация, перезапуск" },
        };

        private static SyncThreadStatus _status = SyncThreadStatus.Initialization;

        public static ICommonConfigReader CommonConfigReader;
        public static IChannelsConfigReader ChannelsConfigReader;
        public static IMultiServerConfigReader MultiServerConfigReader;
        public static NotifyIcon TrayIcon;
        public static MenuItem ChannelsSubMenu;
        public static bool ShowCurrentStatus = true;

        public static void SetSyncThreadStatus(SyncThreadStatus status)
        {
            if (_status == status)
                return;
            _status = status;
            if (ShowCurrentStatus && TrayIcon != null && Settings.Instance != null && Settings.Instance.ShowPopupMessages)
            {
                TrayIcon.BalloonTipText = SyncThreadStatusToString();
                TrayIcon.ShowBalloonTip(1000);
            }
        }

        public static string SyncThreadStatusToString()
        {
            return StatusTexts[_status];
        }

        public static void AddChannelToSubMenu(Guid channelId, string channelName)
        {
            if (ChannelsSubMenu == null)
                return;
            ChannelsSubMenu.MenuItems.Add(new MenuItem(channelName, delegate { SyncThread.Instance.CreateAndShowMonitor(channelId, false); }));
            ChannelsSubMenu.Enabled = true;
        }

        public static void ClearChannelsSubMenu()
        {
            if (ChannelsSubMenu == null)
                return;
            ChannelsSubMenu.MenuItems.Clear();
            ChannelsSubMenu.Enabled = false;
        }
    }
}
