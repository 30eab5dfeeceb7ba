using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;

// The QueueZoneParamsEditor control represents the UI for editing the parameters of a queue zone.
// The class inherits from UserControl.
// It includes event handling for numeric input and is initialized in the InitializeComponent method.
internal partial class QueueZoneParamsEditor : UserControl, IComponentConnector
{
    public QueueZoneParamsEditor()
    {
        InitializeComponent();
    }

    // Event handler for text input. Ensures that input is numeric.
    // If text is not numeric, input is marked as handled, preventing further processing.
    // If the text is empty, the text box is set to 0.
    private void OnNumericPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Only the last character of the composed text is tested. Marking the event handled stops
        // a non-digit from reaching the TextBox.
        if (e.Text.Length > 0 && !Char.IsDigit(e.Text, e.Text.Length - 1))
            e.Handled = true;
        // An empty composition puts 0 in the box instead of leaving it blank.
        if (e.Text == "" && sender is TextBox textBox)
            textBox.Text = "0";
    }
}
