/*
 * Edits a list of groups in a dialog. Initialize takes a deep copy of the given groups and fills
 * the list box with one item per group, so edits touch only the copy that Result returns. The list
 * box items and lGroups are kept at matching indexes, and delete and selection rely on this to
 * find the group behind an item. Selecting an item makes its group the DataContext, and the color
 * picker writes its color into that group and into the item background. Initialize must be called
 * before records are added, because lGroups is null until then.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using FaceVACSPlugin.GUI.ColorPicker;
using static Localization.Strings.FaceRecognitionPlugin;


namespace FaceVACSPlugin.GUI
{
    public partial class GroupManagement : Window
    {
        private List<DBGroup> lGroups;

        public GroupManagement()
        {
            InitializeComponent();

            groupColorPicker.CurrentColorChanged += new EventHandler(colorPicker_Changed);
        }

        public void Initialize(List<DBGroup> groups)
        {
            // Because of the copy, the caller's list is left unchanged unless it takes Result.
            lGroups = (List<DBGroup>)Common.GetObjectDeepCopy(groups);

            foreach (DBGroup group in lGroups)
            {
                ListBoxItem item = new ListBoxItem();
                EditableTextBlock textBlock = new EditableTextBlock();

                textBlock.IsEditable = true;
                textBlock.MouseDoubleClick += (snd, args) => SetCurrentItemInEditMode(true);

                // A two-way binding writes text typed into the editable block straight into the
                // group's Name.
                Binding binding = new Binding();
                binding.Source = group;
                binding.Mode = BindingMode.TwoWay;
                binding.Path = new PropertyPath("Name");
                textBlock.SetBinding(EditableTextBlock.TextProperty, binding);

                item.Background = new SolidColorBrush(group.GetColor());
                item.Content = textBlock;

                lbGroups.Items.Add(item);
            }
        }

        public List<DBGroup> Result => lGroups;

        #region Event Handlers

        private void bAddRecord_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = new ListBoxItem();
            EditableTextBlock textBlock = new EditableTextBlock();
            textBlock.IsEditable = true;
            textBlock.IsInEditMode = true;
            textBlock.MouseDoubleClick += (snd, args) => SetCurrentItemInEditMode(true);

            DBGroup data = new DBGroup();
            // The default name is numbered from the current count, so with three groups the new
            // one gets the suffix 4.
            data.Name = $"{(global::Localization.Strings.FaceRecognitionPlugin.Catalog.DefaultGroup)} {lGroups.Count + 1}";

            Binding binding = new Binding();
            binding.Source = data;
            binding.Mode = BindingMode.TwoWay;
            binding.Path = new PropertyPath("Name");
            textBlock.SetBinding(EditableTextBlock.TextProperty, binding);

            item.Background = new SolidColorBrush(data.GetColor());
            item.Content = textBlock;

            lGroups.Add(data);
            // Items.Add returns the new item's index, which matches the last index of lGroups;
            // selecting it fires SelectionChanged, which makes the new group the DataContext.
            var selectedItem = lbGroups.Items.Add(item);
            lbGroups.SelectedIndex = selectedItem;
        }

        private void bDelRecord_Click(object sender, RoutedEventArgs e)
        {
            if (lbGroups.SelectedItems == null) return;

            // Removing an item from Items also drops it from SelectedItems, so the loop ends once
            // every selected item is gone; the same index is removed from lGroups to keep both
            // lists aligned.
            while (lbGroups.SelectedItems.Count != 0)
            {
                var index = lbGroups.Items.IndexOf(lbGroups.SelectedItems[0]);
                lbGroups.Items.RemoveAt(index);
                lGroups.RemoveAt(index);
            }
        }

        private void SetCurrentItemInEditMode(bool enable)
        {
            if (lbGroups.SelectedItem == null) return;
            ((lbGroups.SelectedItem as ListBoxItem).Content as EditableTextBlock).IsInEditMode = enable;
        }

        private void lbGroups_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
                SetCurrentItemInEditMode(true);
        }

        private void lbGroups_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SetCurrentItemInEditMode(false);
        }

        private void bSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult throws when the window was not opened with ShowDialog; the
                // error is ignored so the window still closes.
                DialogResult = true;
            }
            catch
            { }
            Close();
        }

        private void colorPicker_Changed(object sender, EventArgs e)
        {
            // DataContext holds the selected group, or null when nothing is selected, as set in
            // lbGroups_SelectionChanged.
            if (DataContext != null)
            {
                var color = groupColorPicker.CurrentColor.Color;
                (DataContext as DBGroup).SetColor(color);
                (lbGroups.SelectedValue as ListBoxItem).Background = new SolidColorBrush(color);
            }
        }

        private void lbGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the routed event handled stops it from bubbling to handlers on parent
            // elements.
            e.Handled = true;
            var index = lbGroups.SelectedIndex;
            if (index != -1)
            {
                groupColorPicker.Visibility = Visibility.Visible;
                DataContext = lGroups[index];
                groupColorPicker.CurrentColor = new SolidColorBrush(lGroups[index].GetColor());
                cbGenerateAlarm.IsEnabled = true;
            }
            else
            {
                groupColorPicker.Visibility = Visibility.Hidden;
                cbGenerateAlarm.IsEnabled = false;
                DataContext = null;
            }
        }

        #endregion
    }
}
