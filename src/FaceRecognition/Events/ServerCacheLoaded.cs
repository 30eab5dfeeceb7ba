/*
 * Payload-free raw event whose Guid attribute gives its type a fixed identity.
 */
using Gardalor.RealTimeFrameProviding;
using System;
using System.Runtime.InteropServices;
namespace FaceRecognition.Events
{
    [Serializable]
    [GardalorSerializable]
    [Guid("41BB1825-72F4-4F23-8B9F-1EE664AF92E1")]
    public class ServerCacheLoaded : RawEvent
    {
        public ServerCacheLoaded():base()
        {
        }
    }
}
