/*
 * Serializable command carrying one face pattern whose face data should be found; it is tagged
 * with NeedVideoAnalyticsServer.
 */
using System;
using Gardalor.Commands.CommandAttributes;
using BrirarelSDK;
using FaceRecognition.Common;

namespace FaceRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    [NeedVideoAnalyticsServer]
    public class FindFaceDataCommand : FaceCommand
    {
        public readonly FacePattern FacePattern;

        public FindFaceDataCommand(FacePattern facePattern)
        {
            FacePattern = facePattern;
        }
    }
}
