/*
 * Shows the file, folder and info dialogs the utility uses, each parented to the window the
 * injected ParentWindowResolver finds.
 */
using System;
using System.Windows;
using GUISDK;
using GUISDK.Controls;
using Microsoft.Win32;
using System.Windows.Forms;
using Localization;
using static Localization.Strings.LogPackUtil;

namespace LogPackUtil
{
    public class MessageBoxService
    {
        private readonly ParentWindowResolver _parentWindowResolver;

        public MessageBoxService(ParentWindowResolver parentWindowResolver)
        {
            _parentWindowResolver = parentWindowResolver;
        }

        /// <summary>
        /// Opens in the user's documents folder with defaultName and uses the given extension, e.g.
        /// zip gives default .zip and filter suffix |*.zip. path is filled even on cancel, so
        /// callers must check the result, which is true only when the dialog returned true.
        /// </summary>
        public bool ShowSaveFileDialog(string fileExt, out string path, string defaultName )
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Title = Window1.SaveFileDialogTitle;
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.FileName = defaultName;
            saveFileDialog.DefaultExt = string.Format(".{0}", fileExt);
            saveFileDialog.Filter = Window1.SaveFileDialogFilter + string.Format("|*.{0}", fileExt);
            Window parentWindow = _parentWindowResolver.ResolveParentWindow();
            var result = saveFileDialog.ShowDialog(parentWindow);
            path = saveFileDialog.FileName;
            return result == true;
        }

        /// <summary>
        /// Uses the WinForms dialog, so the WPF parent is wrapped as an IWin32Window; on any result
        /// but OK, selectedPath stays empty and false is returned.
        /// </summary>
        public bool OpenFolderDialog(out string selectedPath)
        {
            selectedPath = string.Empty;

            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

            IWin32Window parentWindow = _parentWindowResolver.ResolveParentWin32Window();
            if (folderBrowserDialog.ShowDialog(parentWindow) != DialogResult.OK)
            {
                return false;
            }

            selectedPath = folderBrowserDialog.SelectedPath;
            return true;
        }

        public void ShowInfo(string message)
        {
            McMessageBox.ShowInfo(_parentWindowResolver.ResolveParentWindow(), message);
        }
    }
}
