/*
 * Debug-only event kept out of scenarios that holds a free-form text. Its EventTime comes from the
 * frame UTC time passed to the constructor, not from a clock read here.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace SmokeFireDetectorLogic
{
    [Serializable]
    [EventSource("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
    [GuidAttribute("13DD900F-3132-4C72-8E48-0CAEF8EF2518")]
    [EventNotUseInScenarios]
    [GardalorSerializable]
    public class FireDebugEvent : RawEvent
    {
        private readonly string _debugString;

        public FireDebugEvent(string debugString, DateTime frameTimeUtc)
        {
            _debugString = debugString;
            EventTime = frameTimeUtc;
        }
        
        public string DebugString => _debugString;
    }
}
