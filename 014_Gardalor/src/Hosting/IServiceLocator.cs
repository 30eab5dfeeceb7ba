using System.Collections.Generic;

/// <summary>
/// Gives the application the services its modules registered.
/// </summary>
public interface IServiceLocator
{
	T Resolve<T>();

	T TryResolve<T>() where T : class;

	IEnumerable<T> ResolveAll<T>();
}
