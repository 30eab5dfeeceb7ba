/*
 * Decides whether a runtime value fits an archive data type by mapping each enum case to one or
 * more runtime type tests on the boxed value. Int32Type accepts a boxed long as well as an int.
 * TransactionGuidType also accepts a string that the Guid type converter can parse.
 * UnsupportedType accepts a string or a char array, and unlisted enum values give false.
 */
using System;
using System.ComponentModel;
using Gardalor.Archiving;

class ArchiveValueTypeChecker
{
    public bool IsValueOfType(object valueObj, ArchiveDbDataType dataType)
    {
        switch (dataType)
        {
            case ArchiveDbDataType.BoolType:
                return IsDataMatchingType<bool>(valueObj);

            case ArchiveDbDataType.Int32Type:
                // The long test comes first, so a boxed long passes here even if its value lies
                // outside the int range.
                return IsDataMatchingType<long>(valueObj) || IsDataMatchingType<int>(valueObj);

            case ArchiveDbDataType.Long64Type:
                return IsDataMatchingType<long>(valueObj);

            case ArchiveDbDataType.DoubleType:
                return IsDataMatchingType<double>(valueObj);

            case ArchiveDbDataType.DateTimeType:
                return IsDataMatchingType<DateTime>(valueObj);

            case ArchiveDbDataType.StringType:
                return IsDataMatchingType<string>(valueObj);

            case ArchiveDbDataType.TransactionGuidType:
                return IsDataMatchingType<Guid>(valueObj) || IsDataMatchingStringToGuidConvertableType<Guid>(valueObj);

            case ArchiveDbDataType.ByteArrayType:
                return IsDataMatchingType<byte[]>(valueObj);

            case ArchiveDbDataType.UnsupportedType:
                return IsDataMatchingType<string>(valueObj) || IsDataMatchingType<char[]>(valueObj);

            default:
                return false;
        }
    }

    static bool IsDataMatchingType<T>(object data)
    {
        return data is T;
    }

    bool IsDataMatchingStringToGuidConvertableType<T>(object data)
    {
        // Anything other than a string, including null, is rejected before any conversion is
        // tried.
        if (!(data is string stringData))
            return false;

        try
        {
            // Parse failures surface as exceptions from the converter, and the catch below turns
            // them into false.
            return TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(stringData) is T;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
