using System;
using System.Collections.Generic;

/// <summary>
/// What the push sender (MessageSender) asks of the server: this server and the others of the system, the
/// credentials it passes stored notifications on with, whether a device's user may get them and whether the
/// licence is valid.
/// </summary>
public interface IMessageHolder
{
    bool ValidateServerName(string userName);

    bool IsLicenseValid();

    Guid GetDefaultServerId();

    IEnumerable<Guid> GetServerIds();

    /// <summary>The address requests to the server go to.</summary>
    string GetServerDescription(Guid serverId);

    string GetHostName();

    string GetPasswordToMobilePushServer();
}
