/// <summary>
/// An application run by the hosting framework: it takes its services once the modules are
/// registered, is then set going, and lets go of everything when the run ends.
/// </summary>
public interface IChannelEvents
{
	void Construct(IServiceLocator serviceLocator);

	void Run(ApplicationTerminator appTerminator);

	void Release();
}
