/*
 * Serializable request that carries a GeneralSettings instance, stored as given with no null
 * check. Unlike the car commands, it does not derive from CarCommand.
 */
using System;
using AutoVPRSPlugin;

namespace PlateRecognition.Commands
{
    [System.Serializable]
    [GardalorSerializable]
    public class CheckRemoteDbConnCommand
    {
        /// <summary>
        /// General настройки.
        /// </summary>
        public readonly GeneralSettings GeneralSettings;

        public CheckRemoteDbConnCommand(GeneralSettings generalSettings)
        {
            GeneralSettings = generalSettings;
        }
    }
}
