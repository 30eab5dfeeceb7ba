/*
 * Turns one semicolon-separated line into a Car by mapping its first 11 fields, by position, onto
 * the owner, company, contact and vehicle properties.
 */
using System;
using RayPlugin;

class RayCarCsvParser
{
    public static Car Parse(string csvFormatText)
    {
        var parts = csvFormatText.Split(';');

        // For example, "a;b" splits into 2 parts and throws, while a line with 13 fields keeps the
        // first 11 and ignores the rest.
        if (parts.Length < 11)
            throw new InvalidOperationException("Неправильный формат csv файла");

        return new Car
        {
            SourcePlateString = parts[0],
            SourcePlateStringFormat = parts[1],
            OwnerLastName = parts[2],
            OwnerFirstName = parts[3],
            OwnerPatronymic = parts[4],
            CompanyName = parts[5],
            Job = parts[6],
            Phone = parts[7],
            AdditionalInfo = parts[8],
            CarBrand = parts[9],
            CarColor = parts[10]
        };
    }
}
