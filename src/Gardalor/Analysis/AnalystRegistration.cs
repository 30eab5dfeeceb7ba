using System;

namespace Gardalor.Analysis
{
    /// <summary>A video analyst type a plug-in registered (IPluginHost.RegisterAnalyst), kept under its type's GUID.</summary>
    public class AnalystRegistration
    {
        public AnalystRegistration(Type analystType)
        {
            AnalystType = analystType;
        }

        public Type AnalystType { get; private set; }
    }
}
