/*
 * Reads a car catalog file line by line, turning each line into a Car through CarCsvParser. A
 * missing file, or an I/O or out-of-memory failure while reading, yields an empty list. A
 * malformed line ends the load with an InvalidOperationException, which the catch filter lets
 * through to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GyrfalconPlugin;

class CarCatalogReader
{
    public List<Car> LoadCars(string filePath)
    {
        if (!File.Exists(filePath))
            return new List<Car>();
        var result = new List<Car>();
        try
        {
            using (var objReader = new StreamReader(filePath))
            {
                string sLine;
                while ((sLine = objReader.ReadLine()) != null)
                {
                    Car car = CarCsvParser.ParseLine(sLine);
                    if (car == null)
                        throw new InvalidOperationException("Ошибка при разборе csv файла");
                    result.Add(car);
                }
            }
        }
        catch (Exception e) when (e is IOException || e is OutOfMemoryException)
        {
            // Cars read before the failure are discarded.
            GyrfalconPluginDefinition.Logger.LogInfoException(e, "Ошибка при чтении каталога автомобилей");
            return new List<Car>();
        }
        return result;
    }

}
