/*
 * A serializable record of GPU decoding use by one client on one device: its megapixel-per-second
 * rate, its GPU channel count and the UTC time it was created. Every field is marked
 * OptionalField, so serialized data that lacks a field still deserializes, with that field left at
 * its default.
 */
using System;
using System.Runtime.Serialization;
namespace QuabeTec.DecodingServer.ClientSide.Dxva
{
    [Serializable]
    [GardalorSerializable]
    internal class DxvaUsedInfo
    {
        [OptionalField]
        public readonly Guid ClientId;
        [OptionalField]
        public readonly Guid DeviceIdentifier;
        [OptionalField]
        public readonly double MegapixelsPerSecond;
        [OptionalField]
        public readonly int GpuChannels;
        [OptionalField]
        public readonly DateTime CreationTimeUtc;
        public DxvaUsedInfo(Guid clientId, Guid deviceIdentifier, double megapixelsPerSecond, int gpuChannels)
        {
            ClientId = clientId;
            DeviceIdentifier = deviceIdentifier;
            MegapixelsPerSecond = megapixelsPerSecond;
            GpuChannels = gpuChannels;
            // The creation time comes from the clock at construction rather than from a parameter.
            CreationTimeUtc = DateTime.UtcNow;
        }
    }
}
