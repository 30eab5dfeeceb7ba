/*
 * Lists the heat-map colour schemes; each member carries a Description attribute string that can
 * be read through System.ComponentModel.
 */
using System.ComponentModel;

namespace HeatMaps.Logic
{
    public enum ImageGenerator : int
    {
        [Description( "Plugins.HeatMaps.BlueRedColorType" )]
        BlueRed,
        [Description( "Plugins.HeatMaps.BlueGreenYellowRedColorType" )]
        BlueGreenYellowRed,
        [Description( "Plugins.HeatMaps.GreyScaleColorType" )]
        GreyScale
    }
}
