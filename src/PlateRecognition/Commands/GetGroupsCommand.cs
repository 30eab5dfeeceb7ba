/*
 * Serializable CarCommand that carries no data of its own.
 */
using System;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class GetGroupsCommand : CarCommand { }
}
