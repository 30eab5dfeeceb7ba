/*
 * User control whose IsActive dependency property is turned into a parameterless Activate event.
 * The change callback fires the event only when the new value is true, so switching back to false
 * raises nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FaceRecognition.Client.FaceDatabase
{
    /// <summary>
    /// Interaction logic for FaceDatabaseGroupsEditor.xaml.
    /// </summary>
    internal partial class FaceDatabaseGroupsEditor : UserControl
    {
        private FaceDatabaseGroupEditorVm _faceDatabaseGroupEditorVm;

        public event Action Activate;
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", 
            typeof(bool), typeof(FaceDatabaseGroupsEditor), new PropertyMetadata(false, IsActivePropertyChanged));

        public FaceDatabaseGroupsEditor()
        {
            InitializeComponent();
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        /// <summary>
        /// WPF calls this callback only on an actual value change, so setting true while it is
        /// already true does not raise Activate again.
        /// </summary>
        private static void IsActivePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var groupsEditor = obj as FaceDatabaseGroupsEditor;
            if (groupsEditor == null)
                return;
            if ((bool)args.NewValue)
                groupsEditor.Activate?.Invoke();
        }
    }
}
