/*
 * Tells a shared buffer whether this side reads or writes.
 */
namespace VelriLor.CrossProcessSync
{
    public enum SharedBufferDirection
    {
        Reading,
        Writing
    };
}
