/*
 * Pairs one door group with the doors fetched for its id.
 */
using System.Collections.Generic;

internal class GroupDoorEntry
{
    public NamedItem Group { get; set; }

    public List<NamedItem> Doors { get; set; }
}
