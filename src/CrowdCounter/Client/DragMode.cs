/*
 * Lists the drag states: none, moving, or resizing by one of four edges.
 */
namespace CrowdCounter.Client
{
    public enum DragMode
    {
        None,
        Move,
        ResizeTop,
        ResizeBottom,
        ResizeLeft,
        ResizeRight
    }
}
