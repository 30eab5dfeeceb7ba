using System;

namespace Gardalor.Config
{
	/// <summary>
	/// One action of a channel's scenario, run when the event it is kept under (SecChannel.EventHandlers) occurs.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ScenarioAction
	{
	}
}
