/*
 * Serializable CarCommand that carries one CarGroup to add, stored as given with no null check.
 */
using System;
using PlateRecognition.Common;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class AddGroupCommand : CarCommand
    {
        public readonly CarGroup CarGroup;

        public AddGroupCommand(CarGroup carGroup)
        {
            CarGroup = carGroup;
        }
    }
}
