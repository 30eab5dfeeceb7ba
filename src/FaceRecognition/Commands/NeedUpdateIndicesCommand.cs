/*
 * Data-free command whose type alone signals that indices need updating; its constructor does
 * nothing.
 */
using System;
using Gardalor.Commands.CommandAttributes;

namespace FaceRecognition.Commands
{
	[Serializable]
    [GardalorSerializable]
    public class NeedUpdateIndicesCommand : FaceCommand
    {
        public NeedUpdateIndicesCommand()
        {
                
        }
    }
}
