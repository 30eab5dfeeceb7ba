/*
 * Serializable raw event type that adds no data of its own.
 */
using System;
using Gardalor.RealTimeFrameProviding;

namespace PlateRecognition.Events
{
    [Serializable]
    [GardalorSerializable]
    public class LicenseErrorEvent : RawEvent
    {
    }
}
