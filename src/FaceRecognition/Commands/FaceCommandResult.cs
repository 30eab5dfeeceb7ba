/*
 * Base result returned for face commands: two failure flags and an optional message, set once,
 * whose defaults describe a success with no message.
 */
using System;

namespace FaceRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class FaceCommandResult
    {
        public readonly bool IsModuleLoadingFail;
        public readonly bool IsCommandFail;
        
        /// <summary>
        /// OptionalField lets serialized data that lacks this field still deserialize, leaving the
        /// message null.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        public readonly string ErrorMessage;

        public FaceCommandResult(bool isCommandFail = false, bool isModuleLoadingFail = false, string errorMessage = null)
        {
            IsCommandFail = isCommandFail;
            IsModuleLoadingFail = isModuleLoadingFail;
            ErrorMessage = errorMessage;
        }
    }
}
