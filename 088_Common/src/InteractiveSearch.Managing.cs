/*
 * Turns a motion index into an ObjectInfo: object class and classified flag from its object index,
 * a placeholder label, colors from person or vehicle indexes, an empty pattern list and the given
 * similarity.
 */
using Gardalor.Analysis;
using InteractiveSearch.Common;
using InteractiveSearch.Common.Indexes;
using System.Collections.Generic;
using System.Drawing;

internal class ObjectInfoFactory : IMotionTracker
{
    public ObjectInfo CreateInfo(MotionObjectIndex index, double similarity)
    {
        // index must be an McIndex or this cast throws InvalidCastException.
        var mcindex = (McIndex)index;
        var info = new ObjectInfo
        {
            Labels = new Dictionary<int, string>(),
            IsClassified = false,
            ObjectClass = PossibleClasses.Unknown
        };
        if (mcindex.ObjectIndex != null)
        {
            info.ObjectClass = mcindex.ObjectIndex.ObjectClass;
            // IsClassified is taken from GetObjectClass rather than from the ObjectClass just
            // copied.
            info.IsClassified = mcindex.GetObjectClass() != PossibleClasses.Unknown;
        }
        info.Labels.Add(-1, "");
        info.Colors = new List<Color>();

        var triggerIndex = ((McIndex)index).ObjectIndex;
        if (triggerIndex != null)
        {
            List<ObjectColor> availableColors = new List<ObjectColor>();
            if (triggerIndex is PersonIndex personIndex)
            {
                availableColors = personIndex.Colors;
            }

            if (triggerIndex is VehicleIndex carIndex)
            {
                availableColors.Add(carIndex.Color);
            }

            foreach (var color in availableColors)
            {
                // Channels are scaled by 255 and truncated, so 0.5 becomes 127; alpha is fixed at
                // 255.
                info.Colors.Add(Color.FromArgb(255,
                    (byte)(color.R * 255),
                    (byte)(color.G * 255),
                    (byte)(color.B * 255)));
            }
        }

        info.Patterns = new List<PatternRecord>();
        info.Similarity = similarity;
        return info;
    }
}
