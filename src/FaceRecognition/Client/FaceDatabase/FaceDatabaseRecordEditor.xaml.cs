/*
 * Code-behind for the record editor control: it exposes a Focused dependency property that becomes
 * true when a text box gets focus, and moves focus to the LastName box whenever the bound
 * FaceDatabaseRecordVm raises RecordConfirmed.
 */
using System.Windows;
using System.Windows.Controls;

namespace FaceRecognition.Client.FaceDatabase
{
    internal partial class FaceDatabaseRecordEditor : UserControl
    {
        public static readonly DependencyProperty FocusedProperty = 
            DependencyProperty.Register(nameof(Focused), typeof(bool), typeof(FaceDatabaseRecordEditor), new PropertyMetadata(default(bool)));

        public FaceDatabaseRecordEditor()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        public bool Focused
        {
            get => (bool)GetValue(FocusedProperty);
            set => SetValue(FocusedProperty, value);
        }
        
        public void OnEditingOpened()
        {
            ComboBoxWithCheckBoxes.SetText();
        }

        private void TextBoxOnGotFocus(object sender, RoutedEventArgs e)
        {
            Focused = true;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler moves from the old view model to the new one, so a replaced record no
            // longer moves focus; a DataContext that is not a FaceDatabaseRecordVm leaves nothing
            // subscribed.
            if(e.OldValue is FaceDatabaseRecordVm oldVm)
                oldVm.RecordConfirmed -= FocusLastName;

            if (!(DataContext is FaceDatabaseRecordVm vm)) 
                return;
            
            vm.RecordConfirmed += FocusLastName;
        }

        private void FocusLastName()
        {
            // If GetTextBox returns null, nothing is focused.
            LastName.GetTextBox()?.Focus();
        }
    }
}
