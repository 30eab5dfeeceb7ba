/*
 * Sets up a plans editor connected to the server described by the settings host, and closes its
 * window on cancel.
 */
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Config;
using Gardalor.Util;
using Configurator;
using Configurator.MainMenu;
using Configurator.TabPlans;
using GUISDK;
using GUISDK.Controls;

public partial class PlanSettingsView
{
    public PlanSettingsView(ISettingsHost settingsHost, IUserInteractiveService userInteractiveService)
    {
        InitializeComponent();

        // Host and port are split from ServerUrl, with 8080 passed as the fallback port.
        var serverHost = UrlHelper.GetHostFromUrl(settingsHost.ServerUrl);
        var serverPort = UrlHelper.GetPortFromUrl(settingsHost.ServerUrl, 8080);

        // The connection logs in as a client with the host's user name and password hash.
        var configServer = new ServerConnection(serverHost, serverPort, settingsHost.UserName, settingsHost.PassHash, UserType.Client);

        var connectedServer = new ConfiguratorServerInfo(settingsHost.ServerId, configServer, null, null);
        // Every provider handed to the editor comes from PlansEditorForHeatmapKostyl.
        PlansEditor.Initialize(
            connectedServer, 
            (CommonConfig)settingsHost.CommonConfig, 
            UserSession.CurrentUser, 
            PlansEditorForHeatmapKostyl.DecodedVideoProviderCreator, 
            PlansEditorForHeatmapKostyl.ChannelsConfigReader, 
            PlansEditorForHeatmapKostyl.RtChannelsProvider, 
            PlansEditorForHeatmapKostyl.PluginClientTool,
            userInteractiveService);
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Only a McStyledWindow parent is closed; any other parent leaves this call doing nothing.
        var window = Parent as McStyledWindow;
        window?.Close();
    }
}
