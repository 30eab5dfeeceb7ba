/*
 * Parameterless command requesting face status; it carries no data, so its type is the whole
 * request.
 */
using System;
using Gardalor.Commands.CommandAttributes;

namespace FaceRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class GetFaceStatusCommand : FaceCommand
    {
        public GetFaceStatusCommand()
        {
        }
    }
}
