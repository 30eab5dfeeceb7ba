/*
 * Serializable CarCommand whose public Reasone field starts as the localized Messages.CloseBarrier
 * text and can be reassigned.
 */
using System;
using static Localization.Strings.AutoVPRSPlugin;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class ManualCloseBarrierCommand : CarCommand
    {
        public string Reasone;
        public ManualCloseBarrierCommand()
        {
            Reasone = Messages.CloseBarrier;
        }
    }
}
