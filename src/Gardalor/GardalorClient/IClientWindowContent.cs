namespace Gardalor.GardalorClient
{
	/// <summary>
	/// What the client's main window shows: attached when the window has loaded; ClientRun sets it going.
	/// </summary>
	public interface IClientWindowContent
	{
		void ClientRun();
	}
}
