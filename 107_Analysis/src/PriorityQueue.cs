/// <summary>
/// A binary search tree on node Value (smaller to the left, equal values to the right) that is also
/// threaded as a doubly linked list. Next moves toward smaller values and Previous toward larger,
/// and _min is the tail, so RemoveMin and MinValue need no tree walk. Insert, RemoveMin and Remove
/// each keep both structures and _count in step, relinking the nodes passed in rather than copying
/// them.
/// </summary>
public class PriorityQueue
{
    private int _count;
    private PriorityQueueNode _root;
    private PriorityQueueNode _min;
    public int CountNodes()
    {
        if (_root == null) { return 0; }
        return CountNodes(_root);
    }
    /// <summary>
    /// Walks the tree recursively, independently of _count; the recursion depth equals the tree
    /// height.
    /// </summary>
    private int CountNodes(PriorityQueueNode node)
    {
        int count = 1;
        if (node.Left != null) { count += CountNodes(node.Left); }
        if (node.Right != null) { count += CountNodes(node.Right); }
        return count;
    }
    public void Insert(PriorityQueueNode node)
    {
        // Clearing every link lets a node that was used before be inserted again without stale
        // pointers.
        node.Parent = null;
        node.Previous = null;
        node.Next = null;
        node.Right = null;
        node.Left = null;
        float value = node.Value;
        bool goLeft = true;
        PriorityQueueNode current = _root;
        PriorityQueueNode parent = null;
        while (current != null)
        {
            parent = current;
            // Example: inserting 5, then 3, then 8 puts 3 left of 5 and 8 right of 5, threading 8,
            // 5, 3 along Next, with _min at 3.
            if (current.Value > value) { goLeft = true; current = current.Left; }
            else { goLeft = false; current = current.Right; }
        }
        if (parent == null)
        {
            _root = node; _min = node;
        }
        else
        {
            node.Parent = parent;
            node.IsLeftChild = goLeft;
            if (goLeft)
            {
                parent.Left = node;
                // A left child sits just after its parent in Next order; if the parent was the
                // tail, the new node becomes the minimum.
                if (parent.Next != null) { parent.Next.Previous = node; }
                else { _min = node; }
                node.Previous = parent;
                node.Next = parent.Next;
                parent.Next = node;
            }
            else
            {
                parent.Right = node;
                // A right child sits just before its parent in Next order, so _min is unchanged.
                if (parent.Previous != null) { parent.Previous.Next = node; }
                node.Previous = parent.Previous;
                node.Next = parent;
                parent.Previous = node;
            }
        }
        _count++;
    }
    public PriorityQueueNode RemoveMin()
    {
        if (_count <= 0) { return null; }
        // The minimum has no left child, so its right subtree simply takes its place in its
        // parent's Left slot, or at the root.
        PriorityQueueNode parent = _min.Parent;
        PriorityQueueNode right = _min.Right;
        PriorityQueueNode min = _min;
        if (right != null) {
            right.IsLeftChild = true; // At the very least, all the right nodes go to the left
            right.Parent = parent;
        }
        if (parent == null) { _root = right; }
        else { parent.Left = right; }
        // Un-thread this one
        _min = _min.Previous;
        if (_min != null) { _min.Next = null; }
        _count--;
        return min;
    }
    public int Count { get { return _count; } }
    public float MinValue
    {
        get
        {
            // An empty queue reports float.MaxValue rather than throwing.
            if (_count <= 0) { return float.MaxValue; }
            return _min.Value;
        }
    }
    /// <summary>
    /// The node must currently be in this queue, because _count is decremented without any check.
    /// </summary>
    public void Remove(PriorityQueueNode node)
    {
        PriorityQueueNode other;
        PriorityQueueNode left = node.Left;
        PriorityQueueNode right = node.Right;
        bool isLeft = node.IsLeftChild;
        bool hasLeft = (left != null);
        bool hasRight = (right != null);
        // The node is taken out of the thread first; if it was the tail, its Previous becomes the
        // new minimum.
        if ((other = node.Previous) != null) { other.Next = node.Next; }
        if ((other = node.Next) != null) { other.Previous = node.Previous; }
        else { _min = node.Previous; }
        if (hasRight && hasLeft)
        {
            // With two children, Previous is the next larger value, which is the leftmost node of
            // the right subtree, and it takes the removed node's place.
            other = node.Previous;
            PriorityQueueNode link;
            if (object.ReferenceEquals(other, right))
            {
                // When that successor is the right child itself, it has no left subtree, so it
                // only needs to adopt the removed node's left child.
                other.Left = left;
                left.Parent = other;
            }
            else
            {
                link = other.Right;
                if (link != null)
                {
                    // The successor's own right subtree moves up into the slot the successor
                    // leaves behind.
                    link.Parent = other.Parent;
                    link.IsLeftChild = other.IsLeftChild;
                }
                if (other.IsLeftChild) { other.Parent.Left = link; }
                else { other.Parent.Right = link; }
                other.Left = left;
                left.Parent = other;
                other.Right = right;
                right.Parent = other;
            }
            // Finish changing things around
            link = node.Parent;
            other.IsLeftChild = isLeft;
            other.Parent = link;
            if (link != null)
            {
                if (isLeft) { link.Left = other; }
                else { link.Right = other; }
            }
            else { _root = other; }
        }
        else
        {
            // With at most one child, that child (or null) is spliced into the removed node's slot
            // in its parent or at the root.
            other = node.Parent;
            // Otherwise, hook up our single child (if any)
            if (hasLeft)
            {
                left.Parent = other;
                left.IsLeftChild = isLeft;
                if (other != null)
                {
                    if (isLeft) { other.Left = left; }
                    else { other.Right = left; }
                }
                else { _root = left; }
            }
            else if (hasRight)
            {
                right.Parent = other;
                right.IsLeftChild = isLeft;
                if (other != null)
                {
                    if (isLeft) { other.Left = right; }
                    else { other.Right = right; }
                }
                else { _root = right; }
            }
            else
            {
                // If not, just clear the parent pointer
                if (other != null)
                {
                    if (isLeft) { other.Left = null; }
                    else { other.Right = null; }
                }
                else { _root = null; }
            }
        }
        _count--;
    }
}
