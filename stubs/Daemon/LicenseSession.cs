// Stand-in for the platform daemon's port service (the separate program that opens the server's ports in the
// system firewall): no daemon runs here, so a port is only noted as opened for its name and nothing in the
// system's firewall changes.
using System.Collections.Generic;

public sealed class LicenseSession
{
    private readonly Dictionary<int, string> _openedPorts = new Dictionary<int, string>();

    /// <summary>Opens the port for the named listener; true once it is open.</summary>
    public bool Validate(int port, string name)
    {
        RegisterPort(port, name);
        return true;
    }

    public void RegisterPort(int port, string name)
    {
        lock (_openedPorts)
            _openedPorts[port] = name;
    }
}
