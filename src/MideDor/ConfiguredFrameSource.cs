/*
 * Sets a fixed default port each time Start runs, before handing over to the shared stream
 * provider's own start logic.
 */
using Gardalor.RealTimeFrameProviding;

namespace MideDor
{
    using System.Threading;

    public class ConfiguredFrameSource : StreamFrameProvider
    {
        public const int
            DefaultPort = 36688;

        public ConfiguredFrameSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        protected override bool Start(CancellationToken b)
        {
            SetDefaultPort(DefaultPort);
            return base.Start(b);
        }
    }
}
