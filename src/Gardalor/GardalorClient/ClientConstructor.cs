namespace Gardalor.GardalorClient
{
	using Gardalor.Config;
	using Gardalor.RealTimeFrameProviding;

	/// <summary>
	/// The client as App starts it through GardalorClientModule (used by App): it takes the client's common
	/// configuration and its live channels from the module's services, and ends the run when the user exits; on release
	/// the live channels are removed.
	/// </summary>
	internal class ClientConstructor : IChannelEvents
	{
		private ApplicationTerminator _terminator;

		public ICommonConfigController CommonConfigController { get; private set; }

		public IRtChannelsController RtChannelsController { get; private set; }

		public void Construct(IServiceLocator serviceLocator)
		{
			CommonConfigController = serviceLocator.Resolve<ICommonConfigController>();
			RtChannelsController = serviceLocator.Resolve<IRtChannelsController>();
		}

		public void Run(ApplicationTerminator appTerminator)
		{
			_terminator = appTerminator;
		}

		public void Release()
		{
			RtChannelsController.RemoveAllRtChannels();
		}

		/// <summary>The user (or the end of the Windows session) closes the client: its run ends.</summary>
		public void ExitByUser()
		{
			_terminator.Terminate(0, "ExitByUser");
		}
	}
}
