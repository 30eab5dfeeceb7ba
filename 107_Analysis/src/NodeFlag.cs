/// <summary>
/// Holds one mutable boolean that an IndexNode can reference through its FlagObject field.
/// </summary>
public class NodeFlag
{
    public bool IsFlagged;
}
