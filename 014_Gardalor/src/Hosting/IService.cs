namespace Gardalor
{
	/// <summary>
	/// Marks a class the modules register as a service of the application.
	/// </summary>
	public interface IService
	{
	}
}
