/*
 * Serializable CarCommand whose public Reasone field starts as the localized Messages.OpenBarrier
 * text and can be reassigned.
 */
using System;
using static Localization.Strings.AutoVPRSPlugin;

namespace PlateRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class ManualOpenBarrierCommand : CarCommand
    {
        public string Reasone;
        public ManualOpenBarrierCommand()
        {
            Reasone = Messages.OpenBarrier;
        }
    }
}
