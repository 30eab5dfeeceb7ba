/*
 * Data holder pairing a list of doors with a list of group nodes.
 */
using System.Collections.Generic;
using VelvoVik.EventReceiving.LiveEvent;

class GroupHierarchy
{
    public List<NamedItem> Doors { get; set; }
    public List<GroupNode> Groups { get; set; }
}
