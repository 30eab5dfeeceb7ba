namespace Gardalor.Analysis
{
    /// <summary>
    /// What was recognised in a motion object (MotionObject.ObjectDescription): a human, a head, a car
    /// or no class; the description classes carry their own data, callers tell them apart by type.
    /// </summary>
    public interface IMotionObjectDescription
    {
    }
}
