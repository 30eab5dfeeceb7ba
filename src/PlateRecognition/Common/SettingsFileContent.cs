/*
 * Serializable holder for a settings file's lines, kept exactly as passed in.
 */
using System;

namespace PlateRecognition.Common
{
    [Serializable]
    [GardalorSerializable]
    public class SettingsFileContent
    {
        public string[] FileLines { get; }

        public SettingsFileContent(string[] fileLines)
        {
            FileLines = fileLines;
        }
    }
}
