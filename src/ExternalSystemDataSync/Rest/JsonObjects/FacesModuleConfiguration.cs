/*
 * JSON entry naming one module with its enabled flag, collected by FacesModulesConfigurations.
 */
using System;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Rest.JsonObjects
{
	[Serializable, GardalorSerializable]
	public class FacesModuleConfiguration
	{
		[JsonProperty("name")]
		public String Name { get; set; }

		[JsonProperty("enabled")]
		public Boolean Enabled { get; set; }
	}
}
