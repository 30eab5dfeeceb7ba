/*
 * Saves a Sash to a stream. The serializer is handed to the Sash, then SaveToFile writes to the
 * stream. Both steps are skipped when no Sash was given, which leaves the stream untouched.
 * DefaultFileName reports 1.qis.
 */
using System.IO;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.SASH
{
    public class SashSaver<T> : IIndexateStructureSaver<T>
    {
        private readonly Sash<T> _dataSash;

        public SashSaver(Sash<T> dataSash)
        {
            _dataSash = dataSash;
        }

        public void Save(Stream saveStream, IObjectSerializator<T> serializator)
        {
            SetSerializator(serializator);
            Serialize(saveStream);
        }

        public string DefaultFileName { get { return "1.qis"; } }

        private void SetSerializator(IObjectSerializator<T> serializator)
        {
            if (_dataSash != null)
            {
                _dataSash.SetSerializator(serializator);
            }
        }

        private void Serialize(Stream saveStream)
        {
            if (_dataSash != null)
            {
                _dataSash.SaveToFile(saveStream);
            }
        }
    }
}
