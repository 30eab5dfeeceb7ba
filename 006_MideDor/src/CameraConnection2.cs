using System;

/// <summary>
/// PTZ connection of the Dallmeier DDZ-4010-SM-HD (006 DallmeierPlugin): made on the camera's address, credentials, channel
/// id, its PTZ port (30000 by default) and IPv6 flag, as the plug-in calls it; no file gives the commands the camera takes
/// on that port or its presets, so it declares no move capabilities and no presets.
/// </summary>
class CameraConnection2 : PtzControllerBase
{
#pragma warning disable 618
    public CameraConnection2(string address, string login, string password, Guid channelId, int port, bool isIpv6Enabled)
        : base(address, login, password, channelId, null, null, port)
#pragma warning restore 618
    {
        IsIpv6Enabled = isIpv6Enabled;
    }

    public override string[] GetPresetsNames()
    {
        return new string[0];
    }
}
