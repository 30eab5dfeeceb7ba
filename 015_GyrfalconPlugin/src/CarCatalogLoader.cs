/*
 * Loads the car catalog from a semicolon-separated cache file, one car per line. A missing file,
 * or an IO or out-of-memory error while reading, gives an empty list, and the IO or memory case is
 * also logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GyrfalconPlugin;

internal class CarCatalogLoader
{
	public List<Car> LoadCars(string cacheFilePath)
	{
		if (!File.Exists(cacheFilePath))
			return new List<Car>();

		var rawCars = new List<Car>();
		try
		{
			using (var sr = new StreamReader(cacheFilePath))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					var car = CarCsvParser.ParseCar(line);
					// Parse errors surface as InvalidOperationException, which the catch filter
					// does not handle, so they propagate to the caller.
					if (car == null)
						throw new InvalidOperationException("Ошибка при разборе csv файла");
					rawCars.Add(car);
				}
			}
		}
		catch (Exception ex) when (ex is IOException || ex is OutOfMemoryException)
		{
			GyrfalconPluginDefinition.Logger
				.LogInfoException(ex, "Ошибка при чтении каталога автомобилей");
			return new List<Car>();
		}
		return rawCars;
	}
}
