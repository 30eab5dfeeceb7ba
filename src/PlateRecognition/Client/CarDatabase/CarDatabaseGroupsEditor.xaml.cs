/*
 * Code-behind for the car group editor view, linking its list and colour picker to a
 * CarDatabaseGroupsEditorVm taken from the DataContext. Selection in the list is copied into the
 * view model's SelectedCarGroupList, and Ctrl key presses set its IsCtrlPressed flag. Colour flows
 * both ways: the view model's ColorSetted event sets the picker, and a colour chosen in the picker
 * is written as an ARGB int to the selected group. Setting IsActive to true raises Activate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GUISDK;
using GUISDK.Controls;

namespace PlateRecognition.Client.CarDatabase
{
    /// <summary>
    /// Interaction logic for CarDatabaseGroupsEditor.xaml
    /// </summary>
    internal partial class CarDatabaseGroupsEditor
    {
        /// <summary>
        /// Defaults to false. WPF calls OnIsActivePropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(CarDatabaseGroupsEditor), new PropertyMetadata(false, OnIsActivePropertyChanged));

        private CarDatabaseGroupsEditorVm _carDatabaseGroupsEditorVm;

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public event Action Activate;


        public CarDatabaseGroupsEditor()
        {
            InitializeComponent();
            // Rebuilds the view model's list from scratch on each selection change, so it matches
            // the list view's current selection. Items are cast to CarDatabaseGroupVm, so the list
            // must hold only that type.
            CarGroupsListView.SelectionChanged += (sender, args) =>
                {
                    if (_carDatabaseGroupsEditorVm == null)
                        return;
                    _carDatabaseGroupsEditorVm.SelectedCarGroupList.Clear();
                    foreach (var item in (sender as StyledListView).SelectedItems)
                    {
                        _carDatabaseGroupsEditorVm.SelectedCarGroupList.Add((CarDatabaseGroupVm)item);
                    }
                            
                    // Scrolls only when exactly one group is selected, so multi-selection does not
                    // move the list.
                    if (_carDatabaseGroupsEditorVm?.SelectedCarGroup != null)
                    {
                        if (_carDatabaseGroupsEditorVm?.SelectedCarGroupList.Count == 1)
                        {
                            (sender as StyledListView).ScrollIntoView(_carDatabaseGroupsEditorVm?.SelectedCarGroup);
                        }
                    }
                };
        }

        private static void OnIsActivePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var editor = obj as CarDatabaseGroupsEditor;
            if (editor == null)
                return;
            // Only a change to true raises Activate, and going back to false does nothing.
            if ((bool)args.NewValue)
                editor.Activate?.Invoke();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext type leaves the field null, and the key and selection handlers
            // then do nothing.
            _carDatabaseGroupsEditorVm = e.NewValue as CarDatabaseGroupsEditorVm;
            // Lets the view model push a brush into the picker.
            if (_carDatabaseGroupsEditorVm != null)
                _carDatabaseGroupsEditorVm.ColorSetted += brush =>
                    {
                        AccurateColorPicker.CurrentColor = brush;
                    };
        }

        private void AccurateColorPicker_OnCurrentColorSet(object sender, EventArgs e)
        {
            if (_carDatabaseGroupsEditorVm?.SelectedCarGroup == null)
                return;
            // The picker colour is converted to the ARGB int the group stores, and setting
            // ArgbColor there also rebuilds that group's GroupsBrush.
            int argbColor = Common.BrushColorIntConverterHelper.GetIntFromColor(AccurateColorPicker.CurrentColor.Color);
            _carDatabaseGroupsEditorVm.SelectedCarGroup.ArgbColor = argbColor;
        }

        private void OnCarGroupKeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl keys are tracked, and the flag stays true until a Ctrl key-up reaches this
            // handler.
            if (_carDatabaseGroupsEditorVm != null && (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl))
            {
                _carDatabaseGroupsEditorVm.IsCtrlPressed = true;
            }
        }

        private void OnCarGroupKeyUp(object sender, KeyEventArgs e)
        {
            if (_carDatabaseGroupsEditorVm != null && (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl))
            {
                _carDatabaseGroupsEditorVm.IsCtrlPressed = false;
            }
        }
    }
}
