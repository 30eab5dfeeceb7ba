/*
 * Holds shared LiveEventClient resources for ZallerenGeneralSettings, with ZallerenClientFactory
 * as the type that creates them.
 */
using CommonTools.Tools.SharedResource;
using VelvoVik.Settings;

namespace VelvoVik.EventReceiving.ClientPool
{
    internal class ZallerenClientPool : SharedResourceHolder<LiveEventClient, ZallerenGeneralSettings, ZallerenClientFactory>
    { }
}
