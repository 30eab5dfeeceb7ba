/*
 * Splits one catalog line on semicolons and maps the first eleven fields, by position, onto a new
 * Car.
 */
using System;
using GyrfalconPlugin;

class CarCsvParser
{
    public static Car ParseLine(string line)
    {
        var splitted = line.Split(';');
        // Extra fields are ignored and fewer than eleven throws, so this never returns null.
        if (splitted.Length < 11)
            throw new InvalidOperationException("Неправильный формат csv файла");
        Car car = new Car
        {
            SourcePlateString = splitted[0],
            SourcePlateStringFormat = splitted[1],
            OwnerLastName = splitted[2],
            OwnerFirstName = splitted[3],
            OwnerPatronymic = splitted[4],
            CompanyName = splitted[5],
            Job = splitted[6],
            Phone = splitted[7],
            AdditionalInfo = splitted[8],
            CarBrand = splitted[9],
            CarColor = splitted[10],
        };
        return car;
    }
}
