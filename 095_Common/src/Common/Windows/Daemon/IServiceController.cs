using System;

/// <summary>
/// Runs the program as a service or in a console (ServiceHost2) and tells of its start, stop, install and the
/// preparing before these.
/// </summary>
public interface IServiceController
{
	void Launch();

	void Shutdown();

	void AddStarting(EventHandler handler);

	void RemoveStarting(EventHandler handler);

	void AddStopped(EventHandler handler);

	void RemoveStopped(EventHandler handler);

	void AddInstalling(EventHandler handler);

	void RemoveInstalling(EventHandler handler);

	void AddPreparing(EventHandler handler);

	void RemovePreparing(EventHandler handler);
}
