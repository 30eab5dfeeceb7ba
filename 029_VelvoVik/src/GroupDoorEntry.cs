using System.Collections.Generic;

/// <summary>
/// Pairs one door group with the doors loaded for it.
/// </summary>
internal class GroupDoorEntry
{
    public IdNameDto Group { get; set; }

    public List<NamedEntity> Doors { get; set; }
}
