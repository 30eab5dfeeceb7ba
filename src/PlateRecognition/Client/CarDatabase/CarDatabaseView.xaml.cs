/*
 * Code-behind for the database window's view. It keeps the current DataContext as a CarDatabaseVm
 * and mirrors the list's multi-selection into that model. It forwards Ctrl key state and the
 * groups editor's Activate event, and lets the presenter show messages and leave group editing.
 * Its handlers assume the DataContext is a CarDatabaseVm, set through OnDataContextChanged before
 * the user interacts.
 */
using System;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using static Localization.Strings.AutoVPRSPlugin;

namespace PlateRecognition.Client.CarDatabase
{
    internal partial class CarDatabaseView
    {
        public event Action ActivateGroupsEditor;

        private CarDatabaseVm _carDatabaseVm;

        public CarDatabaseView()
        {
            InitializeComponent();
            CatalogListView.SelectionChanged += (sender, args) =>
                                                {
                                                    // The model's list is cleared and refilled on every
                                                    // change, so it always matches the list view's
                                                    // current selection. Any item that is not a
                                                    // CarDatabaseRecordVm makes the cast throw.
                                                    _carDatabaseVm.SelectedRecordList.Clear();
                                                    foreach (object item in CatalogListView.SelectedItems)
                                                    {
                                                        _carDatabaseVm.SelectedRecordList.Add((CarDatabaseRecordVm)item);
                                                    }
                                                    if (_carDatabaseVm?.SelectedRecord != null)
                                                    {
                                                        // Scrolling happens only for a single selection, so
                                                        // multi-selection does not jump the view.
                                                        if (_carDatabaseVm?.SelectedRecordList.Count == 1)
                                                        {
                                                            CatalogListView.ScrollIntoView(_carDatabaseVm?.SelectedRecord);
                                                        }
                                                    }
                                                };
            CarDatabaseGroupsEditor.Activate += CarDatabaseGroupsEditorOnActivate;
        }

        public void ShowInfo(string errorMessage)
        {
            McMessageBox.ShowInfo(this, errorMessage);
        }

        public void CloseGroupsEditor()
        {
            // Leaving group editing is only a model flag. The view reacts through its bindings.
            _carDatabaseVm.IsInGroupEditingMode = false;
        }

        private void CarDatabaseGroupsEditorOnActivate()
        {
            ActivateGroupsEditor?.Invoke();
        }

        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            // A DataContext that is not a CarDatabaseVm leaves this field null.
            _carDatabaseVm = args.NewValue as CarDatabaseVm;
        }

        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only the Ctrl keys set the flag, and only releasing a Ctrl key clears it.
            if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
            {
                _carDatabaseVm.IsCtrlPressed = true;
            }
        }

        private void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
            {
                _carDatabaseVm.IsCtrlPressed = false;
            }
        }
    }
}
