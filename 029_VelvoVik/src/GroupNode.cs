/*
 * Data holder pairing one group item with the list of its doors.
 */
using System.Collections.Generic;

class GroupNode
{
    public NamedItem Group { get; set; }
    public List<NamedItem> Doors { get; set; }
}
