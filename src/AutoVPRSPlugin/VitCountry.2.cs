/*
 * Describes a country entry with its optional head country, library and templates. GetIsoCode
 * returns CountryHeadNumber unless it is -1, in which case it falls back to the entry's own
 * CountryNumber.
 */
using System;
using System.Collections.Generic;

namespace AutoVPRSPlugin
{
    [Serializable]
    [GardalorSerializable]
    public class VitCountry
    {
        public string CountryHeadName { get; set; }

        public int CountryHeadNumber;

        public string CountryName { get; set; }

        public int CountryNumber { get; set; }

        public string FullPath { get; set; }

        public int FeatureId { get; set; }

        public string DllName { get; set; }

        public List<VitAutoTemplate> Templates { get; set; }
    }

    public static class VitCountryExtension
    {
        public static int GetIsoCode(this VitCountry vitCountry)
        {
            if(vitCountry.CountryHeadNumber != -1)
            {
                return vitCountry.CountryHeadNumber;
            }
            return vitCountry.CountryNumber;
        }
    }
}
