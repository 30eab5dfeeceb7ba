/// <summary>
/// Holds a name and a flag that EnsurePlateColumn reads as a pending schema update.
/// </summary>
public class PlateRecord
{
    public string PlateNumber;

    public bool IsSaved;
}
