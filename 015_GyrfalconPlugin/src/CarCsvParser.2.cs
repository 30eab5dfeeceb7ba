/*
 * Turns one catalog line into a Car by splitting on ';' and assigning the first eleven fields by
 * position.
 */
using GyrfalconPlugin;

internal class CarCsvParser
{
	public static Car ParseCar(string line)
	{
		string[] array = line.Split(';');
		// Fields beyond the eleventh are ignored, and a line with ten fields throws.
		if (array.Length < 11)
		{
			throw new System.InvalidOperationException("Неправильный формат csv файла");
		}
		return new Car
		{
			SourcePlateString = array[0],
			SourcePlateStringFormat = array[1],
			OwnerLastName = array[2],
			OwnerFirstName = array[3],
			OwnerPatronymic = array[4],
			CompanyName = array[5],
			Job = array[6],
			Phone = array[7],
			AdditionalInfo = array[8],
			CarBrand = array[9],
			CarColor = array[10]
		};
	}
}
