using Gardalor.Analysis;
using SerializableAttribute = System.SerializableAttribute;

namespace InteractiveSearch.Common.Indexes
{
    /// <summary>
    /// Класс, используемый для поиска событий без рассчета дескриптора.
    /// </summary>
    [Serializable]
    [System.AlarusSerializableAttribute]
    public class EmptyIndex : IMotionObjectIndex
    {
        public PossibleClasses ObjectClass => PossibleClasses.Empty;

        public int ObjectSubClass { get; }

        public bool Compare(IMotionObjectIndex index, out float dist)
        {
            dist = float.MaxValue;
            return false;
        }

        public double SimilarThreshold => 0;


        // IMotionObjectIndex names the subclass IndexId and the similarity threshold Score.

        public int IndexId => ObjectSubClass;


        public double Score => SimilarThreshold;

        public byte[] Serialize()
        {
            return new byte[0];
        }
    }
}
