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
            // Bootstraps LogPackUtilModule with LogPackUtilConstructor, passing the command-line
            // arguments.
            ApplicationMonitoring.PerformInitialization<LogPackUtilModule>(new LogPackUtilConstructor(), new InitializationOptions(e.Args, true)).ExecuterBootstrapper();
            SensorScreenHelper.FixWpfTabletSupportProblems();
            SdkGui.InitializeStandartResources();
        }
    }
}
