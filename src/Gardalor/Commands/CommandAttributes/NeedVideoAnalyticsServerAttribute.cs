using System;

namespace Gardalor.Commands.CommandAttributes
{
	/// <summary>
	/// Marks a command that is to be carried out by the video analytics server.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class NeedVideoAnalyticsServerAttribute : Attribute
	{
	}
}
