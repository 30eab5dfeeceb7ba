/// <summary>
/// The role ServerHost is handed to the event dispatch under when it starts running; its users call no
/// member through it.
/// </summary>
public interface IApplicationHost
{
}
