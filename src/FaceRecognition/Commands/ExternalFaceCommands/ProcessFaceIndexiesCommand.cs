/*
 * Wraps a FaceDetectedIndexiesNotifyEvent in a serializable external face command so the event can
 * be passed as a command; the constructor only stores the event reference.
 */
using System;
using Gardalor.Analysis.FaceRecognition;
using FaceRecognition.Events;

namespace FaceRecognition.Commands.ExternalFaceCommands
{
	[Serializable]
    [GardalorSerializable]
    public class ProcessFaceIndexiesCommand : ExternalFaceCommand
    {
        public ProcessFaceIndexiesCommand(FaceDetectedIndexiesNotifyEvent faceDetectedIndexiesNotifyEvent)
        {
            FaceDetectedIndexiesNotifyEvent = faceDetectedIndexiesNotifyEvent;
        }

        public FaceDetectedIndexiesNotifyEvent FaceDetectedIndexiesNotifyEvent { get; }
    }
}
