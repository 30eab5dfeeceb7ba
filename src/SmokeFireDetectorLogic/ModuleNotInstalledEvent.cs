/*
 * Sealed status event without data; the type and GUID are its whole payload.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace SmokeFireDetectorLogic
{
    [Serializable]
    [GuidAttribute("906DA154-F616-4CBA-B3B2-3405304130DA")]
    [DistributeEventOnArchiveServer(true, false)]
    [GardalorSerializable]
    public sealed class ModuleNotInstalledEvent : StatusEvent
    {
    }
}
