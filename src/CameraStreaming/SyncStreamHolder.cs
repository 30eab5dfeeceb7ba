/*
 * Pairs a given stream with a new object, created per holder, to lock on.
 */
using System.IO;

namespace CameraStreaming
{
    public class SyncStreamHolder
    {
        public Stream BaseStream;

        public object SyncRoot;

        public SyncStreamHolder(Stream s)
        {
            BaseStream = s;
            SyncRoot = new object();
        }
    }
}
