/*
 * Abstract serializable base for the group, record and barrier commands.
 */
using System;

namespace PlateRecognition.Commands
{
    [System.Serializable]
    [GardalorSerializable]
    public abstract class CarCommand
    {
        protected CarCommand() { }
    }
}
