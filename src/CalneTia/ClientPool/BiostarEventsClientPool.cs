/*
 * Shares BiostarEventListener instances that BiostarEventsClientFactory builds from general
 * settings, with all behavior inherited from SharedResourceHolder.
 */
using CommonTools.Tools.SharedResource;
using CalneTia.Settings;

namespace CalneTia.ClientPool
{
    internal class BiostarEventsClientPool : SharedResourceHolder<global::BiostarEventListener, BiostarGeneralSettings, global::BiostarEventsClientFactory>
    {
    }
}
