/*
 * Finds the first catalog car whose plate matches a recognized plate record. It compares the first
 * two parts case-insensitively and ignores any further parts.
 */
using GyrfalconPlugin;

internal class CsvCarMatcher
{
	private readonly CatalogSettings catalogSettings;

	public CsvCarMatcher(CatalogSettings settings)
	{
		catalogSettings = settings;
	}

	public bool TryFindCar(PlateRecord record, out Car car)
	{
		// Recognized text splits on '|', catalog plates split on spaces, so "A123BC|77" matches
		// "a123bc 77".
		string[] recognizedNumberParts = record.NumText.ToLowerInvariant().Split('|');
		foreach (Car item in catalogSettings.Cars)
		{
			string[] plateParts = item.SourcePlateString.ToLowerInvariant().Split(' ');
			// A value with fewer than two parts can never match.
			if (plateParts.Length < 2 || recognizedNumberParts.Length < 2)
				continue;

			bool partEquals1 = plateParts[0].Equals(recognizedNumberParts[0]);
			bool partEquals2 = plateParts[1].Equals(recognizedNumberParts[1]);

			if (partEquals1 && partEquals2)
			{
				car = item;
				return true;
			}
		}
		car = null;
		return false;
	}
}
