/*
 * Wraps the faces_modules JSON array so that the whole module list reads as one object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Rest.JsonObjects
{
	[Serializable, GardalorSerializable]
	public class FacesModulesConfigurations
	{
		[JsonProperty("faces_modules")]
		public IEnumerable<FacesModuleConfiguration> FacesModuleConfigurationsCollection { get; set; }
	}
}
