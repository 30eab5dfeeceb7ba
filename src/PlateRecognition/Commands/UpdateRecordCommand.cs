/*
 * Serializable CarCommand that carries one CarRecord to update, stored as given with no null
 * check.
 */
using System;
using PlateRecognition.Common;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class UpdateRecordCommand : CarCommand
    {
        public readonly CarRecord CarRecord;

        public UpdateRecordCommand(CarRecord carRecord)
        {
            CarRecord = carRecord;
        }
    }
}
