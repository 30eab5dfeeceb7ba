using System.Collections.Generic;

namespace Gardalor
{
	/// <summary>
	/// Checks an entity: the messages of the rules it breaks (one a rule), and whether it breaks none.
	/// </summary>
	public interface IValidator<T>
	{
		bool IsValid(T entity);

		IEnumerable<string> Rules(T entity);
	}

	/// <summary>
	/// An entity that a validator checks.
	/// </summary>
	public interface IValidatable<T>
	{
		bool Validate(IValidator<T> validator, out IEnumerable<string> rules);
	}
}
