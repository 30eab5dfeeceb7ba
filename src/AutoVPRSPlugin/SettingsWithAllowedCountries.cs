/*
 * Extends Settings with allowed countries and raw settings file lines, both public fields without
 * defaults.
 */
using System;
using System.Collections.Generic;

namespace AutoVPRSPlugin
{
    [Serializable]
    [GardalorSerializable]
    public class SettingsWithAllowedCountries : Settings
    {
        public List<VitCountry> AllAllowedCountries;

        public String[] SettingsFileLines;
    }
}
