/*
 * Serializable, field-free command whose type alone carries the request.
 */
namespace PeopleCounting3D.Common.Commands
{
    using System;

    [Serializable]
    [GardalorSerializable]
    public class SendLineCoordinatesCommand
    {
    }
}
