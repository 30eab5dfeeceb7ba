/// <summary>
/// Describes a motion object index that can be scored, serialized and compared with another,
/// reporting a distance.
/// </summary>
public interface IMotionObjectIndex
{
    Gardalor.Analysis.PossibleClasses ObjectClass { get; }

    int IndexId { get; }

    bool Compare(IMotionObjectIndex index, out float dist);

    double Score { get; }

    byte[] Serialize();
}
