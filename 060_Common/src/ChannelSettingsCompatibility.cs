/*
 * Deserializes stored channel settings bytes with a binder that redirects some enum type names. A
 * result of the old TrackerNS ChannelSettings type is converted to TrackingChannelSettings, and
 * any other result is returned unchanged.
 */
using System;
using System.Runtime.Serialization;
using Gardalor.Analysis;

public class ChannelSettingsCompatibility : AnalystSettingsCompatibilityAttribute
{
	public override object _IEsBYiMSp9Rdgm4KOy9JWTi99o3(byte[] data)
	{
		var binder = new ChannelSettingsBinder();
		var deserialized = BinarySerializer.Deserialize2(data, binder);
		var oldSettings = deserialized as Gardalor.Analysis.TrackerNS.ChannelSettings;
		if (oldSettings != null)
			return Tracking.Common.TrackingChannelSettings.ConvertFromOldSettings(oldSettings);

		return deserialized;
	}
}


internal class ChannelSettingsBinder : System.Runtime.Serialization.SerializationBinder
{
	public ChannelSettingsBinder()
	{

	}

	public override Type BindToType(string assemblyName, string typeName)
	{
		// Matching is by substring, so any type name that contains the text binds here, and a name
		// that matches neither check gets null.
		if (typeName.Contains("AlertType"))
			return typeof(Gardalor.Analysis.TrackerNS.AlertType);

		if (typeName.Contains("Direction"))
			return typeof(Gardalor.Analysis.TrackerNS.Direction);

		return null;
	}
}
