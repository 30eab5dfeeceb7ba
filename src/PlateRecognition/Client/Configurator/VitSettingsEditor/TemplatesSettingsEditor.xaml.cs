using System.Windows.Controls;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    /// <summary>The view of TemplatesSettingsVm: the countries (checked as chosen) and the selected country's templates.</summary>
    internal partial class TemplatesSettingsEditor : UserControl
    {
        public TemplatesSettingsEditor()
        {
            InitializeComponent();
        }
    }
}
