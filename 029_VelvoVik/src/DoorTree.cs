/*
 * Holds the root doors alongside each group paired with its own doors.
 */
using System.Collections.Generic;

internal class DoorTree
{
    public List<NamedItem> RootDoors { get; set; }

    public List<GroupDoorEntry> GroupDoors { get; set; }
}
