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
    public abstract class MotionObjectIndex : StoredMotionObjectIndex
    {
        public abstract int GetObjectSubClass();

        public new byte[] Serialize()
        {
            return SerializeRoutine();
        }
    }

    /// <summary>
    /// A motion object's index as the indexator plug-ins store it (AbstractIndex: format id and body, read back by
    /// IndexSerializer for the formats registered through the plug-in host), told in MotionObjectIndex's terms.
    /// </summary>
    [Serializable]
    public abstract class StoredMotionObjectIndex : AbstractIndex
    {
        public abstract Guid FormatId { get; }

        public abstract PossibleClasses GetObjectClass();

        protected abstract bool DeserializeRoutine(byte[] indexData);

        protected abstract byte[] SerializeRoutine();

        public abstract int CountPatternMatches(object searchSettings, out float avgDist);

        public override Guid GetFormatId() => FormatId;

        public override PossibleClasses GetPossibleClass() => GetObjectClass();

        /// <summary>No object class: the index describes no object.</summary>
        public override bool IsEmpty() => (int)GetObjectClass() < 0 || GetObjectClass() == PossibleClasses.Empty;

        protected override bool TryDeserialize(byte[] serIndex) => DeserializeRoutine(serIndex);

        protected override byte[] Serialize() => SerializeRoutine();

        public override int FindMatches(object indexatorSearchParams, ref double minResValueFor1Index)
        {
            int matches = CountPatternMatches(indexatorSearchParams, out float avgDist);
            minResValueFor1Index = avgDist;
            return matches;
        }
    }
}
