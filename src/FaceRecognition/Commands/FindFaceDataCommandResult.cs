/*
 * Result of a face data lookup: the found FaceData plus the inherited failure flags and message.
 * The constructor stores FaceData as passed, including null.
 */
using System;
using FaceRecognition.Common;

namespace FaceRecognition.Commands
{
	[Serializable]
    [GardalorSerializable]
    public sealed class FindFaceDataCommandResult : FaceCommandResult
    {
        private readonly Guid _similarPersonId;
        private readonly FaceData _faceData;

        public FindFaceDataCommandResult(FaceData faceData,
            bool isCommandFail = false, bool isModuleLoadingFail = false, string errorMessage = null) : base(isCommandFail, isModuleLoadingFail, errorMessage)
        {
            _faceData = faceData;
        }

        public FaceData FaceData
        {
            get { return _faceData; }
        }
    }
}
