/*
 * View model that holds an auto-save folder path and a maximum folder size, and reports changes to
 * both through the base class's property notification. The find-folder command can always run. It
 * opens a Windows Forms folder browser and writes the chosen path back into AutoSaveFullPath, so
 * any bound view updates. The size value is only stored here and is not checked.
 */
using System.Windows.Forms;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK.Controls;
using GUISDK.Helpers;

namespace PlateRecognition.Client.Configurator.Common.AutoSavePlateDirectoryEditor
{
	using DialogResult = System.Windows.Forms.DialogResult;

	public class AutoSavePlatesDirectoryEditorVm : BaseViewModel
	{
		private readonly ICommand _findFolderCommand;

		public AutoSavePlatesDirectoryEditorVm (string autoSaveFullPath, int maxAutoSaveFolderSize)
		{
			AutoSaveFullPath = autoSaveFullPath;
			MaxAutoSaveFolderSize = maxAutoSaveFolderSize;
			_findFolderCommand = new RelayCommand (OpenFolder, o => true);
		}

		public string AutoSaveFullPath
		{
			get => NotifyPropertyGet (() => AutoSaveFullPath);
			set => NotifyPropertySet (() => AutoSaveFullPath, value);
		}
		public int MaxAutoSaveFolderSize
		{
			get => NotifyPropertyGet (() => MaxAutoSaveFolderSize);
			set => NotifyPropertySet (() => MaxAutoSaveFolderSize, value);
		}

		public ICommand FindFolderCommand => _findFolderCommand;

		private void OpenFolder (object sender)
		{
			var dialog = new FolderBrowserDialog ();
			// Cancelling the dialog leaves the previous path unchanged.
			if (dialog.ShowDialog () == DialogResult.OK)
			{
				AutoSaveFullPath = dialog.SelectedPath;
			}
		}
	}
}
