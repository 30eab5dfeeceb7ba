/*
 * Starts the SymeZo service by wrapping a gateway server builder and installer, passing them with
 * the command-line arguments to the factory, then running the result.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using ClientServer;

namespace SymeZo
{
    internal class Program
    {
        private static int Main()
        {
            var appCreator = new ServiceInstaller("SymeZo");
            var application = CameraServiceFactory.RunService<SymeZoModule>(
                new ServiceWrapper(new GatewayServerBuilder(), appCreator), new CommandLineOptions(System.Environment.GetCommandLineArgs(), true));
            application.Run();
            // The exit code is 0 whenever Run returns without throwing.
            return 0;
        }
    }
}
