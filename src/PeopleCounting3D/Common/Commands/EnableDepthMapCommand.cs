/*
 * Serializable command carrying a DepthMapType value that selects which kind of depth map to
 * enable.
 */
namespace PeopleCounting3D.Common.Commands
{
    using System;

    [Serializable]
    [GardalorSerializable]
    public sealed class EnableDepthMapCommand
    {
        public readonly DepthMapType DepthMapType;

        public EnableDepthMapCommand(DepthMapType depthMapType)
        {
            DepthMapType = depthMapType;
        }
    }
}
