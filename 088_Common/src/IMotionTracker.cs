using System.Collections.Generic;
using System.Drawing;
using Gardalor.Analysis;

/// <summary>What the interactive search tells of a found object (ObjectInfoFactory): from its index and similarity.</summary>
internal interface IMotionTracker
{
    ObjectInfo CreateInfo(MotionObjectIndex index, double similarity);
}

/// <summary>A found object as the search shows it: its class, labels, colours, the examples it matched, its similarity.</summary>
internal class ObjectInfo
{
    public Dictionary<int, string> Labels { get; set; }

    public bool IsClassified { get; set; }

    public PossibleClasses ObjectClass { get; set; }

    public List<Color> Colors { get; set; }

    public List<PatternRecord> Patterns { get; set; }

    public double Similarity { get; set; }
}

/// <summary>An example a found object matched (ObjectInfo.Patterns; the factory starts the list empty).</summary>
internal class PatternRecord
{
}
