/*
 * This command carries no data; its type and attributes are its whole content.
 */
using System;
using Gardalor.Commands.CommandAttributes;

namespace CommonTools.Indexing
{
	[Serializable]
	[NeedVideoAnalyticsServer]
	[GardalorSerializable]
	public class GetMotionTrackingEnabledCommand
	{
	}
}
