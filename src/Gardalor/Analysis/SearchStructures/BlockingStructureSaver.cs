/*
 * Serializes the shared index structure under the LockState lock. IsReady is raised first, which
 * stops the asynchronous builder from starting new insertions so it releases the lock.
 */
using System.IO;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures
{
    public class BlockingStructureSaver<T>
    {
        private readonly IIndexateStructureSaver<T> _internalSaver;
        private readonly LockState _blocker;

        public BlockingStructureSaver(LockState blocker, IIndexateStructureSaver<T> saver)
        {
            _blocker = blocker;
            _internalSaver = saver;
        }


        public void Save(Stream fileStream, IObjectSerializator<T> serializator)
        {
            _blocker.IsReady = true;
            lock (_blocker.SyncRoot)
            {
                try
                {
                    // An IOException is swallowed and other exceptions propagate; in both cases
                    // finally clears IsReady so that building resumes.
                    _internalSaver.Save(fileStream, serializator);
                }
                catch (IOException)
                {
                }
                finally
                {
                    _blocker.IsReady = false;
                }
            }
        }

        public string DefaultFileName
        {
            get { return _internalSaver.DefaultFileName; }
        }
    }
}
