/*
 * Plate recognition record read from the database.
 */
using Gardalor;
using System.Collections.Generic;

internal class PlateRecord : IValidatable<PlateRecord>
{
	#region Члены, реализующие IValidatable

	/// <summary>
	/// Validation goes to the supplied validator: the rules it reports go out through the
	/// parameter, and its verdict is returned.
	/// </summary>
	public bool Validate(IValidator<PlateRecord> validator, out IEnumerable<string> rules)
	{
		rules = validator.Rules(this);
		return validator.IsValid(this);
	}
	#endregion

	public long Id { get; set; }
	public string PhotoPath { get; set; }
	public int Time { get; set; }
	public string AdInfo { get; set; }
	public string NumText { get; set; }
}
