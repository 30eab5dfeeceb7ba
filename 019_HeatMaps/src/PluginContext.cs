/*
 * Holds the plugin host and app info in static fields for process-wide access, and defines the WPF
 * application class.
 */
using System.Windows;
using Gardalor;

public static class PluginContext
{
    public static IPluginAppInfo AppInfo;
    private static IPluginHost host;

    public static IPluginHost Host
    {
        get
        {
            return host;
        }
        set
        {
            host = value;
        }
    }
}

public partial class App : Application
{
    public App()
        : base()
    {
        this.InitializeComponent();
    }
}
