namespace Gardalor.ServerUpdate
{
	/// <summary>
	/// The server's update state as the update request processors change it (ServerUpdateService): where the state
	/// stands, and the folder a pushed update package is unpacked into.
	/// </summary>
	public interface ServerUpdateController
	{
		ServerUpdateStates GetState();

		void SetState(ServerUpdateStates state);

		string GetUpdatePacketDirectoryPath();
	}
}
