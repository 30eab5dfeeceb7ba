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
            var appCreator = new CustomApplicationCreator("SymeZo");
            var application = PlatformAdapterFactory.CreateApplication<SymeZoModule>(
                new CustomApplicationBuilder(new GatewayServerBuilder(), appCreator));
            application.Start();
            return 0;
        }
    }
}
