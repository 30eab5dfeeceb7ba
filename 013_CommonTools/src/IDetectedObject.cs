/// <summary>
/// Key of a detection kept in a trajectory store; keys compare by value (see DetectedObjectId,
/// NewPrimaryKey).
/// </summary>
public interface IDetectedObject
{
}
