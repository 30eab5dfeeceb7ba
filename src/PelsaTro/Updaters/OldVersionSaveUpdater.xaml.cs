/*
 * WPF user control that shows a localized warning naming the client installer file and lets the
 * user save a copy of that installer elsewhere. The button opens a save dialog, copies the
 * installer to the chosen path, overwriting any file there, and opens the target folder. Errors
 * from the copy or the folder opening are only logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using PelsaTro.Localization;

namespace PelsaTro.Updaters
{
    using UpdaterCommon;
    /// <summary>
    /// Interaction logic for OldVersionSaveUpdater.xaml
    /// </summary>
    public partial class OldVersionSaveUpdater : UserControl
    {
        private readonly string _clientInstallerName;

        public string UserName
        {
            get { return Environment.UserName; }
        }

        public OldVersionSaveUpdater(string clientInstallerName)
        {
            _clientInstallerName = clientInstallerName;
            InitializeComponent();
        }

        public string WarningText
        {
            get
            {
                // Looks up the format string for the current UI culture and falls back to the
                // generated resource property when that returns null. Only the file name, not the
                // full path, fills the placeholder.
                var formatString = Localization.Localization.ResourceManager.GetString("OldVersionUpdateWarningFormatString", Thread.CurrentThread.CurrentUICulture) ??                                    
                                    Localization.Localization.OldVersionUpdateWarningFormatString;
                return string.Format(formatString, Path.GetFileName(_clientInstallerName));
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Suggests the installer's own file name and starts browsing at C:\.
            var dialog = new System.Windows.Forms.SaveFileDialog
            {
                FileName = Path.GetFileName(_clientInstallerName),
                InitialDirectory = "C:\\"
            };

            // Cancel, or any other result but OK, returns without copying.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            try
            {
                File.Copy(_clientInstallerName, dialog.FileName, true);
                var directory = Path.GetDirectoryName(dialog.FileName);
                if (directory == null)
                {
                    return;
                }
                // Starting a folder path opens it in the shell's file browser.
                Process.Start(directory);
            }
            catch (Exception exception)
            {
                Logger.WriteToLog("Ошибка при копировании инсталятора или открытии папки" + exception);
            }
        }
    }
}
