/*
 * Serializable command with no fields, so its type alone is the request.
 */
namespace PeopleCounting3D.Common.Commands
{
    using System;

    [Serializable]
    [GardalorSerializable]
    public sealed class EnableVisualsCommand
    {
    }
}
