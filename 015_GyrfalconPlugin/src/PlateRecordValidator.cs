/*
 * Validates plate records. The only rule is a non-empty NumText, and IsValid is true exactly when
 * Rules yields nothing.
 */
using Gardalor;
using Localization.Strings.Plugins;
using System.Collections.Generic;
using System.Linq;

internal class PlateRecordValidator : IValidator<PlateRecord>
{
	public bool IsValid(PlateRecord entity)
	{
		return !Rules(entity).Any();
	}

	public IEnumerable<string> Rules(PlateRecord entity)
	{
		if (string.IsNullOrEmpty(entity.NumText))
			yield return Localization.Strings.Plugins.GyrfalconPlugin.AutoPlate;
	}
}
