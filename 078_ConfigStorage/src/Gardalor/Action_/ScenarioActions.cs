using System;
using System.Collections.Generic;
using Gardalor.Config;

namespace Gardalor.Action_
{
	/// <summary>What a scenario action does (ScenarioAction.Action); kept with the channel's configuration.</summary>
	public interface IAction
	{
	}

	/// <summary>Raises an alarm on the channel.</summary>
	[Serializable]
	public class GenerateAlarmAction : IAction
	{
	}

	/// <summary>Starts recording the channel for TimeInterval milliseconds, on behalf of the initiator.</summary>
	[Serializable]
	public class EnableRecAction : IAction
	{
		public EnableRecAction(RecordInitiatorTypes initiator)
		{
			Initiator = initiator;
		}

		public RecordInitiatorTypes Initiator { get; set; }

		public int TimeInterval { get; set; }
	}

	/// <summary>Stops recording the channel, on behalf of the initiator.</summary>
	[Serializable]
	public class DisableRecAction : IAction
	{
		public DisableRecAction(RecordInitiatorTypes initiator)
		{
			Initiator = initiator;
		}

		public RecordInitiatorTypes Initiator { get; set; }
	}

	/// <summary>Sets the camera's output PortID to Value.</summary>
	[Serializable]
	public class SetCameraOutputAction : IAction
	{
		public int PortID { get; set; }

		public int Value { get; set; }
	}

	/// <summary>Sends an e-mail through the mail server of index ServerIndex, with the frame of the event when AttachFrame.</summary>
	[Serializable]
	public class SendEmailAction : IAction
	{
		public int ServerIndex { get; set; }

		public string AdressFrom { get; set; }

		public string AdressTo { get; set; }

		public string MailMessage { get; set; }

		public bool AttachFrame { get; set; }

		public bool UseFrameFromArchive { get; set; }
	}

	/// <summary>A user a mobile push goes to.</summary>
	[Serializable]
	public class MobilePushUser
	{
		public User UserForPush { get; set; }
	}

	/// <summary>Sends TextToSend as a push notification to the mobile devices of the users listed.</summary>
	[Serializable]
	public class MobilePushServiceAction : IAction
	{
		public string TextToSend { get; set; }

		public List<MobilePushUser> UsersList { get; } = new List<MobilePushUser>();

		public void AddUserByName(string userName)
		{
			UsersList.Add(new MobilePushUser { UserForPush = new User { Name = userName } });
		}
	}
}

namespace Gardalor
{
	/// <summary>The dependencies a scenario action made from a request gets before it is used.</summary>
	public static class FieldDependenciesInjectorProvider
	{
		private static readonly FieldDependenciesInjector Injector = new FieldDependenciesInjector();

		public static FieldDependenciesInjector GetDependenciesInjector()
		{
			return Injector;
		}
	}

	/// <summary>
	/// Gives a scenario action made from a request what it needs from the server. The actions written here keep all
	/// they need (a mobile push keeps its users by name), so there is nothing to set.
	/// </summary>
	public class FieldDependenciesInjector
	{
		public void InjectDependencies(object target)
		{
		}
	}

	/// <summary>Who turned a channel's recording on or off.</summary>
	public enum RecordInitiatorTypes
	{
		/// <summary>A scenario of the video analytics (the REST scenarios' actions).</summary>
		Analitic,

		/// <summary>An operator through the command API ("recording", "disablelimitarchiverecordrate").</summary>
		Operator
	}
}
