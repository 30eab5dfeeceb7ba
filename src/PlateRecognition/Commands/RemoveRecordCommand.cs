/*
 * Serializable CarCommand that carries one CarRecord to remove, stored as given with no null
 * check.
 */
using System;
using PlateRecognition.Common;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class RemoveRecordCommand : CarCommand
    {
        public readonly CarRecord CarRecord;

        public RemoveRecordCommand(CarRecord carRecord)
        {
            CarRecord = carRecord;
        }
    }
}
