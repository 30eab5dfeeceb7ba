/*
 * Serializable outcome of a command: two failure flags and an error message, which default to
 * false, false and null. ErrorMessage is marked OptionalField, so serialized data that lacks it
 * still deserializes and leaves it null.
 */
using System;
using System.Runtime.Serialization;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class CarCommandResult
    {
        public readonly bool IsModuleLoadingFail;

        public readonly bool IsCommandFail;

        [OptionalField]
        public readonly string ErrorMessage;

        public CarCommandResult(bool isCommandFail = false, bool isModuleLoadingFail = false, string errorMessage = null)
        {
            IsCommandFail = isCommandFail;
            IsModuleLoadingFail = isModuleLoadingFail;
            ErrorMessage = errorMessage;
        }
    }
}
