/*
 * Loads the car catalog from a text file, one semicolon-separated record per line, by passing each
 * line to RayCarCsvParser.Parse and collecting the results in file order. A missing file, or an IO
 * or out-of-memory failure while reading, yields an empty list; that failure is logged.
 */
using System;
using System.IO;
using System.Collections.Generic;
using RayPlugin;

class RayCarCatalogReader
{
    public List<Car> ReadCars(string filename)
    {
        if (!File.Exists(filename))
            return new List<Car>();

        var cars = new List<Car>();

        try
        {
            using (var reader = new StreamReader(filename))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    var car = RayCarCsvParser.Parse(line);

                    // A line with fewer than 11 fields throws InvalidOperationException from
                    // Parse, which the filter below does not catch, so it reaches the caller.
                    if (car != null)
                        cars.Add(car);
                }
            }
        }
        catch (Exception ex) when (ex is IOException || ex is OutOfMemoryException)
        {
            RayPluginDefinition.Logger.LogInfoException(ex, "Ошибка при чтении каталога автомобилей");
            return new List<Car>();
        }

        return cars;
    }
}
