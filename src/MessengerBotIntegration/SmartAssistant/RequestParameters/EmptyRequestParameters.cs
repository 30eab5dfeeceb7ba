/*
 * Serializable parameter type with no fields, so it serializes to an empty JSON object.
 */
using System;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class EmptyRequestParameters
	{}
}
