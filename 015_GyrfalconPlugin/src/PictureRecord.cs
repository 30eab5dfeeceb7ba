/*
 * Carries one photo row's fields; Validate fills rules from the validator's Rules and returns its
 * IsValid result for this record.
 */
using System.Collections.Generic;
using Gardalor;

internal class PictureRecord : IValidatable<PictureRecord>
{
	public long Id { get; set; }

	public string PhotoPath { get; set; }
	public int Time { get; set; }
	public string AdInfo { get; set; }
	public string NumText { get; set; }

	public bool Validate(IValidator<PictureRecord> validator, out IEnumerable<string> rules)
	{
		rules = validator.Rules(this);
		return validator.IsValid(this);
	}
}
