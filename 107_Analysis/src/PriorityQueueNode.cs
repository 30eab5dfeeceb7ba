/*
 * Node for PriorityQueue, carrying a fixed index and value plus tree links (Left, Right, Parent,
 * IsLeftChild) and list links (Next, Previous); Reset clears them all for reuse.
 */
using System;

public class PriorityQueueNode
{
    public PriorityQueueNode Left;
    public PriorityQueueNode Right;
    public PriorityQueueNode Parent;
    public PriorityQueueNode Next;
    public PriorityQueueNode Previous;
    private float _value;
    /// <summary>
    /// Value changes only through Reset, and the node's place in the queue depends on it, so Reset
    /// belongs only on a node that is out of any queue.
    /// </summary>
    public float Value { get { return _value; } }
    private int _index;
    public int Index { get { return _index; } }
    /// <summary>
    /// Tells which slot of Parent holds this node; it has no meaning for the root.
    /// </summary>
    public bool IsLeftChild = true;

    public PriorityQueueNode(int index, float value) { _index = index; _value = value; }
    public void Reset(int index, float value)
    { Left = null;
        Right = null;
        Parent = null;
        Next = null;
        Previous = null;
        IsLeftChild = true;
        _index = index;
        _value = value; }
}
