/*
 * Loads the indexing field; Load returns false for any stream and serializer.
 */
using System.IO;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingField
{
    public class Loader<T> : IIndexateStructureLoader<T>
    {
        public bool Load(Stream fileStream, IObjectSerializator<T> serializator)
        {
            return false;
        }
    }
}
