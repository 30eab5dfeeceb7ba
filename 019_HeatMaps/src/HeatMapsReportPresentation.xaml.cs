/*
 * Hosts the heat map preview, bound to its view model, after first giving ChannelNameConverter
 * that view model's config reader.
 */
using System.Windows.Controls;

/// <summary>
/// Логика взаимодействия для HeatMapsReportPresentation.xaml
/// </summary>
internal partial class HeatMapsReportPresentationControl : UserControl
{
    public UserControl Window
    {
        get { return this; }
    }

    public HeatMapsReportPresentationControl(ChannelHeatMapViewModel heatMapsReportPresentationViewModel)
    {
        // The property is static, so the most recently constructed control sets the reader for
        // every converter instance.
        ChannelNameConverter.PluginsConfigReader = heatMapsReportPresentationViewModel.PluginsConfigReader;
        
        InitializeComponent();

        DataContext = heatMapsReportPresentationViewModel;
    }
}
