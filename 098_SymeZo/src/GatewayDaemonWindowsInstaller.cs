using Gardalor;
using Gardalor.Util;

namespace SymeZo
{
    public class GatewayDaemonWindowsInstaller : ServerDaemonWindowsInstaller
    {
    }

}
