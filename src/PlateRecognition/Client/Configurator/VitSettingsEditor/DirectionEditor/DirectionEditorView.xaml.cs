/*
 * Code-behind for the direction editor view; it only loads the XAML, and behaviour comes from
 * DirectionEditorViewModel.
 */
using System.Windows.Controls;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor.DirectionEditor
{
    /// <summary>
    /// Interaction logic for DirectionEditorView.xaml
    /// </summary>
    internal partial class DirectionEditorView : UserControl
    {
        public DirectionEditorView()
        {
            InitializeComponent();
        }
    }
}
