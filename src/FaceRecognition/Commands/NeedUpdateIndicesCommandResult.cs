/*
 * Carries a status reply holding a flag for whether indices need updating and counts of valid and
 * invalid indices, next to the base failure flags and message. Every value is set once in the
 * constructor and read back through get-only properties.
 */
using System;

namespace FaceRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class NeedUpdateIndicesCommandResult : FaceCommandResult
    {
        private readonly bool _needUpdateIndices;
        private readonly int _validIndicesCount;
        private readonly int _invalidIndicesCound;
        
        /// <summary>
        /// The two counts are stored as given. NeedUpdateIndices is passed in separately and is not
        /// derived from them here.
        /// </summary>
        public NeedUpdateIndicesCommandResult(bool needUpdateIndices, int validIndicesCount, int invalidIndicesCound,
            bool isCommandFail = false, bool isModuleLoadingFail = false, string errorMessage = null) : base(isCommandFail, isModuleLoadingFail, errorMessage)
        {
            _needUpdateIndices = needUpdateIndices;
            _validIndicesCount = validIndicesCount;
            _invalidIndicesCound = invalidIndicesCound;
        }

        public bool NeedUpdateIndices
        {
            get { return _needUpdateIndices; }
        }

        public int ValidIndicesCount
        {
            get { return _validIndicesCount; }
        }

        public int InvalidIndicesCount
        {
            // Returns _invalidIndicesCound; the constructor checks neither count for sign or
            // range, so any int passes through unchanged.
            get { return _invalidIndicesCound; }
        }
    }
}
