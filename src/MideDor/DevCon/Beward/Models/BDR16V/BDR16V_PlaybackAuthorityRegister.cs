/*
 * Holds a JSON reply of a code, a message and a key, mapped by Newtonsoft.Json under those names.
 */
using Basic;
using Newtonsoft.Json;

namespace MideDor.DevCon.Beward.Models.BDR16V
{
	class BDR16V_PlaybackAuthorityRegister
	{
		[JsonProperty ("Code")]
		public string Code { get; set; }
		[JsonProperty ("Msg")]
		public string Msg { get; set; }
		[JsonProperty ("Key")]
		public string Key { get; set; }
	}
}
