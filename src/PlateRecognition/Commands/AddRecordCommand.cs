/*
 * Serializable CarCommand that carries one CarRecord to add, stored as given with no null check.
 */
using System;
using PlateRecognition.Common;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class AddRecordCommand : CarCommand
    {
        public readonly CarRecord CarRecord;

        public AddRecordCommand(CarRecord carRecord)
        {
            CarRecord = carRecord;
        }
    }
}
