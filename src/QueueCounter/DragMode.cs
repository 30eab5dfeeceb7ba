/*
 * Drag gestures: none, moving the whole shape, or resizing one of its four edges.
 */
namespace QueueCounter {
    public enum DragMode : int {
        None = 0,
        Move = 1,
        ResizeTop = 2,
        ResizeBottom = 3,
        ResizeLeft = 4,
        ResizeRight = 5,
    }
}
