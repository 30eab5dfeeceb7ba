/*
 * Wraps a CommandType by storing it as an int field and casting it back whenever Type is read.
 */
using System;
using Gardalor.Analysis.TrackerNS;

namespace Tracking.Common
{
	[GardalorSerializable]
	[Serializable]
	public class Command
	{
		readonly int _type;

		public Command(CommandType type)
		{
			_type = (int)type;
		}

		public CommandType Type { get { return (CommandType)_type; } }
	}
}
