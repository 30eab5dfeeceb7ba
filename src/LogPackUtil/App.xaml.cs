/*
 * Starts the service host that CameraServiceFactory builds for LogPackUtilModule and
 * LogPackUtilConstructor, passing the command-line arguments, then applies the tablet fix and the
 * SDK's standard GUI resources.
 */
using System.Windows;
using Gardalor.GUI;
using Gardalor.Util;
using GUISDK;

namespace LogPackUtil
{
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CameraServiceFactory.RunService<LogPackUtilModule>(new LogPackUtilConstructor(), new CommandLineOptions(e.Args, false)).Start();
            SensorScreenHelper.FixWpfTabletSupportProblems();
            SdkGui.InitializeStandartResources();
        }
    }
}
