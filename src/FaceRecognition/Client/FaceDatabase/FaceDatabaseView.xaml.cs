/*
 * Code-behind for the face database view. It forwards the groups editor's Activate as
 * ActivateGroupsEditor, shows error text in a message box, and steps back through group-editing
 * levels when the window's back button calls CloseGroupsEditorAsync. It follows the current
 * FaceDatabaseVm through DataContext changes so the list scrolls to a record whenever the view
 * model reports one was opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GUISDK.Controls;
using GUISDK.Helpers;

namespace FaceRecognition.Client.FaceDatabase
{
    internal partial class FaceDatabaseView
    {
        private FaceDatabaseVm _faceDatabaseVm;

        public FaceDatabaseView()
        {
            InitializeComponent();
            FaceDatabaseGroupsEditor.Activate += FaceDatabaseGroupsEditorOnActivate;
        }

        public event Action ActivateGroupsEditor;

        public event Action GroupsEditorClosed;       

        public void ShowErrorInfo(string errorMessage)
        {
            McMessageBox.ShowInfo(this, errorMessage);
        }

        /// <summary>
        /// Each call leaves one level: inclusion or exclusion mode returns to group operations,
        /// group operations mode closes, and otherwise the groups editor itself closes and
        /// GroupsEditorClosed is raised. As an async void method, it catches and logs exceptions
        /// here because no caller can observe them.
        /// </summary>
        public async void CloseGroupsEditorAsync()
        {
            try
            {
                if (_faceDatabaseVm.IsGroupExclusionMode
                    || _faceDatabaseVm.IsGroupInclusionMode)
                {
                    await _faceDatabaseVm.GoBackToGroupOperationsModeAsync();
                    return;
                }

                if (_faceDatabaseVm.IsGroupOperationsMode)
                {
                    await _faceDatabaseVm.CloseGroupOperationsModeAsync();
                    return;
                }

                await _faceDatabaseVm.CloseGroupsEditorAsync();
                GroupsEditorClosed?.Invoke();
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "Error while closing face database groups editor");
            }
        }

        private void FaceDatabaseGroupsEditorOnActivate()
        {
            ActivateGroupsEditor?.Invoke();
        }

        private void ScrollToSelectedRecord()
        {
            CatalogListView.ScrollIntoView(CatalogListView.SelectedItem);
        }

        /// <summary>
        /// Moves the scroll subscription from the old view model to the new one; a null or
        /// non-FaceDatabaseVm context leaves no subscription.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dpChangedEventArgs)
        {
            if (_faceDatabaseVm != null)
            {
                _faceDatabaseVm.FaceDatabaseOnSelectedRecordOpened -= ScrollToSelectedRecord;
            }

            _faceDatabaseVm = dpChangedEventArgs.NewValue as FaceDatabaseVm;
            if (_faceDatabaseVm != null)
            {
                _faceDatabaseVm.FaceDatabaseOnSelectedRecordOpened += ScrollToSelectedRecord;
            }
        }

        private void OnListViewPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (sender as ListView)?.GetChildOfType<ScrollViewer>();
            // Scrolls by the raw wheel delta: a forward notch with Delta 120 lowers VerticalOffset
            // by 120. The event is then marked handled so the list's own wheel handling does not
            // run as well.
            scrollViewer?.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            if (scrollViewer != null)
            {
                e.Handled = true;
            }
        }
    }
}
