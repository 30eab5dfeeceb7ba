using System;
using Gardalor;
using Gardalor.Config;

/// <summary>
/// Supplies the full config and device id; Refresh reloads them.
/// </summary>
internal interface IMultiServerConfigProvider : IService
{
    CommonConfig GetFullConfig();

    Guid GetDeviceId();

    void Refresh();
}
