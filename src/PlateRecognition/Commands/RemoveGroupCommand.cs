/*
 * Serializable CarCommand that carries one CarGroup to remove, stored as given with no null check.
 */
using System;
using PlateRecognition.Common;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class RemoveGroupCommand : CarCommand
    {
        public readonly CarGroup CarGroup;

        public RemoveGroupCommand(CarGroup carGroup)
        {
            CarGroup = carGroup;
        }
    }
}
