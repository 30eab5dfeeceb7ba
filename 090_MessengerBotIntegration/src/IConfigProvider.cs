/*
 * Service contract that returns a CommonConfig and device Guid, raises ConfigChanged, and
 * refreshes on request.
 */
using System;
using Gardalor;
using Gardalor.Config;

internal interface IMultiServerConfigProvider : IService
{
    event Action ConfigChanged;

    CommonConfig GetFullConfig();

    Guid GetDeviceId();

    void Refresh();
}
