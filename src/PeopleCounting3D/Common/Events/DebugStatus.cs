/*
 * Raw event reporting a single debug flag, shaped like ChangeDebugStatusCommand, set once through
 * the constructor and exposed as a readonly field.
 */
namespace PeopleCounting3D.Common.Events
{
    using System;
    using System.Runtime.InteropServices;
    using Gardalor.RealTimeFrameProviding;

    [Guid("3CB98866-C92D-4EE7-B8E3-DF2B56112E9B")]
    [Serializable]
    [EventNotUseInScenarios]
    [GardalorSerializable]
    public class DebugStatus : RawEvent
    {
        public readonly bool IsDebugEnabled;

        public DebugStatus(bool isDebugEnabled)
        {
            IsDebugEnabled = isDebugEnabled;
        }
    }
}
