namespace Gardalor.ServerUpdate
{
	/// <summary>
	/// The server's update state as the update request processors change it (ServerUpdateService): where the state
	/// stands, the folder a pushed update package is unpacked into, and the revert to the previous server.
	/// </summary>
	public interface ServerUpdateController
	{
		ServerUpdateStates GetState();

		void SetState(ServerUpdateStates state);

		string GetUpdatePacketDirectoryPath();

		/// <summary>The server's update state, versions and whether a revert to the previous server is possible.</summary>
		ServerUpdateInfo GetServerUpdateInfo();

		/// <summary>Runs the previous server's revert script (RunServerRevertRequestProcessor).</summary>
		void RunRevert();

		/// <summary>Runs the received update package's update script (RunServerUpdateRequestProcessor).</summary>
		void RunUpdate();
	}
}
