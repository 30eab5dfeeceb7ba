using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Gardalor.GUI
{
    /// <summary>
    /// The folders a screen reads from (033's archive player: its archive folders), picked by the user (Add: a folder
    /// dialog; Remove: the one selected) or set by the screen; each change is told to OnStatusChanged with the count.
    /// </summary>
    public class FoldersSelector : UserControl
    {
        private readonly ListBox _list = new ListBox();
        private List<string> _folders = new List<string>();

        public FoldersSelector()
        {
            var add = new Button { Content = "+", Width = 24, Margin = new Thickness(0, 0, 5, 0) };
            var remove = new Button { Content = "-", Width = 24 };
            add.Click += (sender, e) => AddFolder();
            remove.Click += (sender, e) => RemoveSelected();
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 5, 0, 0) };
            buttons.Children.Add(add);
            buttons.Children.Add(remove);
            DockPanel.SetDock(buttons, Dock.Bottom);
            var panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(_list);
            Content = panel;
        }

        /// <summary>Told the number of folders after each change.</summary>
        public Action<int> OnStatusChanged { get; set; }

        public List<string> Folders
        {
            get { return _folders; }
            set
            {
                _folders = value == null ? new List<string>() : value.Distinct().ToList();
                _list.ItemsSource = null;
                _list.ItemsSource = _folders;
                OnStatusChanged?.Invoke(_folders.Count);
            }
        }

        private void AddFolder()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = global::Localization.Strings.GUI.FoldersSelector.FolderDialogDescription })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !_folders.Contains(dialog.SelectedPath))
                    Folders = _folders.Concat(new[] { dialog.SelectedPath }).ToList();
            }
        }

        private void RemoveSelected()
        {
            var selected = _list.SelectedItem as string;
            if (selected != null)
                Folders = _folders.Where(folder => folder != selected).ToList();
        }
    }
}
