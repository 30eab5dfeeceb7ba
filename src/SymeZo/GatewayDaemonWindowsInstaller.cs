/*
 * Windows service installer for the gateway, inheriting all its behaviour unchanged from the base
 * installer.
 */
using Gardalor;
using Gardalor.Util;
using ServerDaemonWindowsInstaller = DaemonInstallerBase;

namespace SymeZo
{
    public class GatewayDaemonWindowsInstaller : ServerDaemonWindowsInstaller
    {
    }

}
