/*
 * Saves the indexing field; callers that need a file name get IndField.xml from DefaultFileName.
 */
using System.IO;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingField
{
    public class Saver<T> : IIndexateStructureSaver<T>
    {
        private const string _defaultFileName = "IndField.xml";

        public void Save(Stream stream, IObjectSerializator<T> serializator)
        {
            
        }

        public string DefaultFileName
        {
            get { return _defaultFileName; }
        }
    }
}
