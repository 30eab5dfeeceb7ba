/*
 * Groups three lists of channels, named Added, Changed and Removed, which start empty and can be
 * replaced; the class has no behaviour of its own.
 */
using System.Collections.Generic;
using Gardalor.Config;

namespace Gardalor.MonitoringServer
{
    internal class ConfigComparisonResult
    {
        public List<SecChannel> Added = new List<SecChannel>();
        public List<SecChannel> Changed = new List<SecChannel>();
        public List<SecChannel> Removed = new List<SecChannel>();
    }
}
