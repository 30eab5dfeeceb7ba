using System;

namespace Gardalor.Analysis
{
    /// <summary>
    /// The index of a motion object as it is kept with the object (ObjectDescription.Index) and
    /// stored in the archive (Serialize): each index format (McIndex) names itself by FormatId and
    /// writes and reads its own bytes.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public abstract class MotionObjectIndex
    {
        public abstract Guid FormatId { get; }

        protected abstract bool DeserializeRoutine(byte[] indexData);

        protected abstract byte[] SerializeRoutine();

        public abstract int CountPatternMatches(object searchSettings, out float avgDist);

        public abstract PossibleClasses GetObjectClass();

        public abstract int GetObjectSubClass();

        public byte[] Serialize()
        {
            return SerializeRoutine();
        }
    }
}
