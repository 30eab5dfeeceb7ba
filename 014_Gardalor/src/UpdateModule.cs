/// <summary>
/// The server's updates: a module of the server's start (ServiceModule, SingleServerConfigModule); none of its services is built yet,
/// so it registers nothing.
/// </summary>
public class UpdateModule : RegistrationModule
{
}
