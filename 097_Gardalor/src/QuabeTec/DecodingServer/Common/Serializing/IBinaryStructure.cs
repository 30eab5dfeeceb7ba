/// <summary>
/// A structure written to shared memory as its bytes, its first field an Int32 holding the size it was written with,
/// so that a reader of another version can read it (BackwardCompatibilityStructureDeserializer).
/// </summary>
public interface IBinaryStructure
{
	int Size { get; set; }
}
