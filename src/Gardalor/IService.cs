namespace Gardalor
{
	/// <summary>
	/// Marks a class as one of the program's services: the parts that the modules register and that are resolved
	/// and disposed with the program.
	/// </summary>
	public interface IService
	{
	}
}
