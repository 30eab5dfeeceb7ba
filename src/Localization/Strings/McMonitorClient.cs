/*
 * Provides the monitor client's texts: two top-level entries, plus nested classes for mail
 * settings, the main window, the observation control, SNMP settings and the settings control. Each
 * getter forwards one fixed key, the class path plus the property name (for example
 * "McMonitorClient.ObserveControl.NoData"), to LocalizationManager.Instance.Translate. Nothing is
 * stored, so every read is a new lookup. A nested class name such as SettingsControl also appears
 * in McMonitorAgent, but the outer class in each key keeps the lookups apart.
 */
namespace Localization.Strings
{
    public static class McMonitorClient
    {
        /// <summary>
        /// Surv and Auth are top-level, so their keys have only two parts.
        /// </summary>
        public static string Surv 
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorClient.Surv"); }
        }
        
        public static string Auth 
        {
            get { return LocalizationManager.Instance.Translate(@"McMonitorClient.Auth"); }
        }

        /// <summary>
        /// The mail settings title and the test button caption are two independent keys under
        /// "McMonitorClient.MailSettings.".
        /// </summary>
        public static class MailSettings
        {
            public static string TitleMailSettings
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.MailSettings.TitleMailSettings"); }
            }

            public static string TestButtonCaption
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.MailSettings.TestButtonCaption"); }
            }
        }

        /// <summary>
        /// This is a different MainWindow from BrirarelStatusInfo.MainWindow; the namespace prefix
        /// in the key keeps them apart.
        /// </summary>
        public static class MainWindow
        {
            public static string WindowTitle
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.MainWindow.WindowTitle"); }
            }
            
            public static string Observation
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.MainWindow.Observation"); }
            }
            
            public static string Settings
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.MainWindow.Settings"); }
            }
            
            public static string DisableSettings
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.MainWindow.DisableSettings"); }
            }
            
            /// <summary>
            /// ProgramName appears in several classes, but each one has its own literal, so this
            /// entry is translated separately from the others.
            /// </summary>
            public static string ProgramName
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.MainWindow.ProgramName"); }
            }
        }


        /// <summary>
        /// ObserveControl has the most entries, mixing state names, yes/no labels and a unit; each
        /// is an independent key with no shared state.
        /// </summary>
        public static class ObserveControl
        {
            public static string LabelAvailableNo
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.LabelAvailableNo"); }
            }
            
            public static string LabelAvailableYes
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.LabelAvailableYes"); }
            }
            
            /// <summary>
            /// tbChLb, tbChLb2 and tbChLb3 are separate keys; the trailing digit is part of the key
            /// literal, and tbChLb3 is declared further down, next to Mb.
            /// </summary>
            public static string tbChLb
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.tbChLb"); }
            }

            public static string tbChLb2
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.tbChLb2"); }
            }
            
            public static string HighLoad
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.HighLoad"); }
            }
            
            public static string NormalLoad
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.NormalLoad"); }
            }

            /// <summary>
            /// ActiveState, ErrorArchive, BlockState, NoLicense, NotConfig and UnknownState are
            /// plain lookups; matching a server state to one of them happens outside this class.
            /// </summary>
            public static string ActiveState
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.ActiveState"); }
            }
            
            public static string ErrorArchive
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.ErrorArchive"); }
            }
            
            public static string BlockState
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.BlockState"); }
            }
            
            public static string NoLicense
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.NoLicense"); }
            }

            public static string NotConfig
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.NotConfig"); }
            }
            
            public static string UnknownState
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.UnknownState"); }
            }

            /// <summary>
            /// Work and DontWork form a pair of independent keys, and this class never decides
            /// which of them applies.
            /// </summary>
            public static string Work
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.Work"); }
            }
            
            public static string DontWork
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.DontWork"); }
            }
            
            public static string ArchSwitchOff
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.ArchSwitchOff"); }
            }

            public static string ChanNum
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.ChanNum"); }
            }
            
            public static string SmartDisabled
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.SmartDisabled"); }
            }
            
            public static string NoData
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.NoData"); }
            }
            
            /// <summary>
            /// Mb is a translated string like the others; this class does no number formatting.
            /// </summary>
            public static string Mb
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.Mb"); }
            }

            public static string tbChLb3
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.tbChLb3"); }
            }
            
            public static string IsCheckingNow
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.IsCheckingNow"); }
            }
            
            /// <summary>
            /// ServerDisconnect and IsCheckingNow are status texts returned unchanged, and they are
            /// read the same way as the labels around them.
            /// </summary>
            public static string ServerDisconnect
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.ServerDisconnect"); }
            }

            public static string Information
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.Information"); }
            }
            
            public static string LabelSoundLb
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.LabelSoundLb"); }
            }
            
            public static string FuncSwitchedOff
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.FuncSwitchedOff"); }
            }
            
            public static string LabelFirmwareLb
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.ObserveControl.LabelFirmwareLb"); }
            }
        }

        /// <summary>
        /// SNMPSettings has a single entry; its own nested class gives it a three-part key, so it
        /// is kept apart from other Title properties such as BrirarelPlayer.GotoDTForm.Title.
        /// </summary>
        public static class SNMPSettings
        {
            public static string Title
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.SNMPSettings.Title"); }
            }
        }

        /// <summary>
        /// Names must be unique within this nested class, because they are properties of one type,
        /// but they may repeat names used in other classes, since the key prefix differs.
        /// </summary>
        public static class SettingsControl
        {
            public static string ApplyConfig
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.SettingsControl.ApplyConfig"); }
            }
            
            public static string DontApply
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.SettingsControl.DontApply"); }
            }
            
            public static string DvrDisk
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.SettingsControl.DvrDisk"); }
            }
            
            public static string TitleSmsSettings
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.SettingsControl.TitleSmsSettings"); }
            }
            
            public static string LbInterval
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.SettingsControl.LbInterval"); }
            }
            
            public static string CbOutput
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.SettingsControl.CbOutput"); }
            }

            /// <summary>
            /// NewServerAdressInputDialogTitle and NewServerAdressInputDialog spell "Adress" the
            /// same way in the property and the key; the key literal, not the property name,
            /// decides what is looked up.
            /// </summary>
            public static string NewServerAdressInputDialogTitle
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.SettingsControl.NewServerAdressInputDialogTitle"); }
            }

            public static string NewServerAdressInputDialog
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.SettingsControl.NewServerAdressInputDialog"); }
            }

            public static string CbChannelAlarm
            {
                get { return LocalizationManager.Instance.Translate(@"McMonitorClient.SettingsControl.CbChannelAlarm"); }
            }
        }
    }
}
