using System.Collections.Generic;

namespace Gardalor.Analysis.VideoAnalysts
{
    /// <summary>An analyst client whose zones are kept in its general settings, not a channel's (091's VitClient: its parking zones).</summary>
    public interface IGeneralZonesAnalyst
    {
        List<VideoAnalystZone> GetGeneralZones(object generalSettings);
    }
}
