/*
 * Builds the SelvoTra module container from the startup command-line arguments, applies the WPF
 * tablet-support workaround, starts the container, then initializes the shared GUI and SDK
 * resources.
 */
using Gardalor;
using Gardalor.GUI;
using System.Windows;
using GUISDK;

namespace ArchivePlayer
{
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			AppContainer selvoTraModule = AppContainer.BuildContainer<SelvoTra.SelvoTraModule>(new SelvoTra.SelvoTraConstructor(), new CommandLineOptions(e.Args, true));
			SensorScreenHelper.FixWpfTabletSupportProblems();
			selvoTraModule.Start();
			ResourceInitializer.Initialize();
			GUISDK.SdkGui.InitializeStandartResources();
		}
	}
}
