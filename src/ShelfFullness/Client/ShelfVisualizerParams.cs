/*
 * Display options for the shelf visualiser. Contour drawing starts off and follows the checkable
 * menu item's state.
 */
using System;

using Gardalor;
using Gardalor.Analysis;
using ShelfFullness.Common;

namespace ShelfFullness.Client
{
    [Serializable]
    [GardalorSerializable]
    internal sealed class ShelfVisualizerParams
    {
        public ShelfVisualizerParams()
        {
            ShowObjContours = false;
        }

        public bool ShowObjContours { get; set; }
    }
}
