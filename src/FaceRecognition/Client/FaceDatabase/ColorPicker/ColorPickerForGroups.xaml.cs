/*
 * Code-behind for the group color picker. While the control is loaded, it closes the picker's
 * popups whenever the hosting window moves, resizes or loses focus, or when the face database view
 * closes its groups editor. Handlers are attached in Loaded and detached in Unloaded, and the view
 * model taken from the data context is handed the advanced color dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GUISDK.Helpers;

namespace FaceRecognition.Client.FaceDatabase.ColorPicker
{
    public partial class ColorPickerForGroups : UserControl
    {
        private ColorPickerForGroupsVm _vm;

        public ColorPickerForGroups()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var window = AncestorHelper.FindAncestor<Window>(this);

            // The view model may have changed since OnLoaded, so removal does not depend on it.
            if (window == null)
                return;

            window.LocationChanged -= Close;
            window.SizeChanged -= Close;
            window.Deactivated -= Close;

            var faceDatabaseView = AncestorHelper.GetChildOfType<FaceDatabaseView>(window);
            if (faceDatabaseView == null)
                return;

            faceDatabaseView.GroupsEditorClosed -= Close;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var window = AncestorHelper.FindAncestor<Window>(this);

            // If there is no view model at load time, nothing is attached, so a data context set
            // later gets no auto-closing until the control loads again.
            if (window == null || _vm == null)
                return;

            // Each subscription uses the Close overload that matches that event's delegate type,
            // and both overloads end in the view model's Close.
            window.LocationChanged += Close;
            window.SizeChanged += Close;
            window.Deactivated += Close;

            var faceDatabaseView = AncestorHelper.GetChildOfType<FaceDatabaseView>(window);
            if (faceDatabaseView == null)
                return;
            
            faceDatabaseView.GroupsEditorClosed += Close;
        }

        private void Close()
        {
            _vm?.Close();
        }

        private void Close(object sender, EventArgs e)
        {
            Close();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _vm = e.NewValue as ColorPickerForGroupsVm;
            // This runs on every data context change so that the current view model receives the
            // dialog's result.
            _vm?.SetAdvancedColorPicker(AdvancedColorPickerDialog);
        }
    }
}
