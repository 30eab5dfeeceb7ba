/*
 * Shows a dialog for editing a list of car groups: renaming them in place, adding, deleting and
 * recolouring them. Initialize fills the list box from the list returned by GetObjectDeepCopy, and
 * every later edit goes to that list, which Result hands back. The list box and _lGroups are kept
 * parallel, so item i always shows group i, and selection, deletion and colour changes rely on
 * that shared index. Selecting a group makes it the window's DataContext, which the colour picker
 * handler writes into.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Database;
using Strings = Localization.Strings.AutoVPRSPlugin;
using PlateRecognition.Common;
using PlateRecognition.Client.FileWindow.ColorPicker;

namespace PlateRecognition.Client.FileWindow
{
    /// <summary>
    /// Логика взаимодействия для GroupManagement.xaml
    /// </summary>
    public partial class GroupManagement : Window
    {
        /// <summary>
        /// Stays null until Initialize runs, so Initialize must be called before the add button is
        /// used; its order must match LbGroups.Items.
        /// </summary>
        private List<DBGroup> _lGroups = null;
       

        /// <summary>
        /// The picker handler is attached once for the window's life and acts only while a group is
        /// selected.
        /// </summary>
        public GroupManagement()
        {
            InitializeComponent();

            GroupColorPicker.CurrentColorChanged += ColorPickerChanged;
        }

        /// <summary>
        /// Each item's text is bound two-way to the group's Name, so an in-place rename updates the
        /// group object directly, while the item background is a fixed brush built from the group's
        /// colour.
        /// </summary>
        public void Initialize(List<DBGroup> groups)
        {
            _lGroups = (List < DBGroup > )FaceVACSPlugin.Common.GetObjectDeepCopy(groups);
            foreach(var group in _lGroups)
            {
                ListBoxItem lvItem = new ListBoxItem();
                EditableTextBlock etb = new EditableTextBlock() { IsEditable = true };
                etb.MouseDoubleClick += (snd, args) =>
                {
                    SetCurrentItemInEditMode(true);
                };
                Binding brect = new Binding()
                {
                    Source = group,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath("Name")
                };
                etb.SetBinding(EditableTextBlock.TextProperty, brect);

                lvItem.Background = new SolidColorBrush(group.GetColor());

                lvItem.Content = etb;
                LbGroups.Items.Add(lvItem);
            }
        }

        /// <summary>
        /// Returns the edited list, including groups added or removed in the dialog.
        /// </summary>
        public List<DBGroup> Result
        {
            get
            {
                return _lGroups;
            }
        }

        /// <summary>
        /// The new item starts in edit mode so the name can be typed at once; the default name
        /// numbers from the current count, e.g. with 3 groups it ends in " 4".
        /// </summary>
        private void BAddRecordClick(object sender, RoutedEventArgs e)
        {
            ListBoxItem lvItem = new ListBoxItem();
            EditableTextBlock etb = new EditableTextBlock() { IsEditable = true, IsInEditMode = true  };
            etb.MouseDoubleClick += (snd, args) =>
            {
                SetCurrentItemInEditMode(true);
            };

            var newGroup = new DBGroup();
            newGroup.Name = string.Format(Strings.GroupManagment.NewGroup + " {0}", _lGroups.Count + 1);

            Binding brect = new Binding()
            {
                Source = newGroup,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("Name")
            };
            etb.SetBinding(EditableTextBlock.TextProperty, brect);

            lvItem.Background = new SolidColorBrush(newGroup.GetColor());

            lvItem.Content = etb;
            // The group is appended before the item, so both sit at the same index when selecting
            // the item raises LbGroupsSelectionChanged.
            _lGroups.Add(newGroup);
            int newIndex = LbGroups.Items.Add(lvItem);

            LbGroups.SelectedIndex = newIndex;
        }

        /// <summary>
        /// Removes each selected item together with the group at the same index.
        /// </summary>
        private void BDelRecordClick(object sender, RoutedEventArgs e)
        {
            if (LbGroups.SelectedItems == null)
                return;
            // Removing an item from Items also drops it from SelectedItems, so taking index 0 each
            // pass ends the loop.
            while(LbGroups.SelectedItems.Count != 0)
            {
                int removeIndex = LbGroups.Items.IndexOf(LbGroups.SelectedItems[0]);
                LbGroups.Items.RemoveAt(removeIndex);
                _lGroups.RemoveAt(removeIndex);
            }
        }

        /// <summary>
        /// Used by double-click and F2 to enter edit mode and by a mouse-down on the list to leave
        /// it; nothing happens with no selection or a non-editable item.
        /// </summary>
        private void SetCurrentItemInEditMode(bool enable)
        {
            if (LbGroups.SelectedItem == null)
                return;
            var val = ((ListBoxItem)LbGroups.SelectedItem).Content as EditableTextBlock;
            if (val != null)
            {
                val.IsInEditMode = enable;
            }
        }

        private void LbGroupsKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.F2)
            {
                SetCurrentItemInEditMode(true);
            }
        }

        private void LbGroupsMouseDown(object sender, MouseButtonEventArgs e)
        {
            SetCurrentItemInEditMode(false);
        }

        private void BSelectClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // In WPF, setting DialogResult throws when the window was not opened with
                // ShowDialog; the error is logged and the window still closes.
                DialogResult = true;
            }
            catch(Exception ex)
            {
                PlateRecognitionCommon.Logger.LogError($"{ex} gfregregregtegr32r234htr");
            }
            Close();
        }

        private void ColorPickerChanged(object sender, EventArgs e)
        {
            // DataContext is null while nothing is selected, so picker changes are ignored then.
            if (DataContext != null)
            {
                var newColor = GroupColorPicker.CurrentColor.Color;
                var newGroup = (DBGroup)DataContext;
                newGroup.SetColor(newColor);

                var sel = (ListBoxItem)LbGroups.SelectedValue;
                sel.Background = new SolidColorBrush(newColor);
            }
        }

        private void LbGroupsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled keeps it from bubbling to enclosing elements.
            e.Handled = true;
            int ind = LbGroups.SelectedIndex;
            if (ind != -1)
            {
                GroupColorPicker.Visibility = System.Windows.Visibility.Visible;
                // DataContext is set before the picker colour, so any CurrentColorChanged raised
                // by that assignment writes to the newly selected group.
                DataContext = _lGroups[ind];
                GroupColorPicker.CurrentColor = new SolidColorBrush(_lGroups[ind].GetColor());
                CbGenerateAlarm.IsEnabled = true;
                CbAutoBarrierUp.IsEnabled = true;
            }
            else
            {
                GroupColorPicker.Visibility = System.Windows.Visibility.Hidden;
                CbGenerateAlarm.IsEnabled = false;
                CbAutoBarrierUp.IsEnabled = false;
                // Clearing DataContext makes ColorPickerChanged skip its work until a group is
                // selected again.
                DataContext = null;
            }
        }
    }
}
