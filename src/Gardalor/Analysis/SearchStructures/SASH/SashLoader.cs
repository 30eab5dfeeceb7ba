/*
 * Loads a Sash from a stream. The serializer is installed on the Sash first, so the Sash holds it
 * when Build reads the stream. Build then reads the stream using the Sash's own Size as the second
 * argument, and its success flag is returned.
 */
using System.IO;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.SASH
{
    public class SashLoader<T> : IIndexateStructureLoader<T>
    {
        private readonly Sash<T> _dataSash;

        public SashLoader(Sash<T> dataSash)
        {
            _dataSash = dataSash;
        }

        public bool Load(Stream file, IObjectSerializator<T> serializator)
        {
            SetSerializator(serializator);
            bool result = Deserialize(file);
            return result;
        }

        private void SetSerializator(IObjectSerializator<T> serializator)
        {
            if (_dataSash != null)
            {
                _dataSash.SetSerializator(serializator);
            }
        }

        private bool Deserialize(Stream file)
        {
            return _dataSash.Build(file, _dataSash.Size);
        }
    }
}
