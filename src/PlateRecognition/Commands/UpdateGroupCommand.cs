/*
 * Serializable CarCommand that carries one CarGroup, exposed through the field named Group, with
 * no null check.
 */
using System;
using PlateRecognition.Common;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class UpdateGroupCommand : CarCommand
    {
        public readonly CarGroup Group;

        public UpdateGroupCommand(CarGroup carGroup)
        {
            Group = carGroup;
        }
    }
}
