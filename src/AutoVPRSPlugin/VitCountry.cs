/*
 * Serializable description of a country: head and country names, feature id, ISO code, DLL name,
 * and its list of templates.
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
		public string CountryName { get; set; }
		public int FeatureId { get; set; }
		public int IsoCode { get; set; }
		public string DllName { get; set; }
		public List<VitAutoTemplate> Templates { get; set; }
	}
}
