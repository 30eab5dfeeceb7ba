/// <summary>
/// The comparator's settings that ObjectIndex.ComputeDistance and the part scores pass along; the callers compare with
/// the defaults (default(ComparisonOptions)).
/// </summary>
[System.Serializable]
[GardalorSerializable]
public struct ComparisonOptions
{
}
