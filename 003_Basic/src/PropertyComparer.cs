using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Методы для проверки объектов на совпадение значений их свойств
/// </summary>
internal class PropertyComparer
{
  /// <summary>
  /// Метод предназначен для проверки объектов на совпадение значений их свойств.
  /// </summary>
  /// <typeparam name="T">Тип объектов, свойства которых подвергаются проверке на равенство.</typeparam>
  /// <param name="obj1">Первый объект для проверки.</param>
  /// <param name="obj2">Второй объект для проверки.<</param>
  /// <param name="ignore">Свойства, которые необходимо проигнорировать при проверке.</param>
  /// <returns>True - если совпадают значения всех свойств объектов,
  /// False - если хотябы одно свойство не совпадает.</returns>
  public static bool PropertiesEquals<T>(T obj1, T obj2, params string[] ignore) where T : class
  {
    // Null arguments are rejected, so a null array item, compared through the recursive call in
    // CompareArrays, also throws.
    if (obj1 == null)
    {
      throw new ArgumentNullException("obj1");
    }

    if (obj2 == null)
    {
      throw new ArgumentNullException("obj2");
    }

    // Assume that if the left is a value-type and the right is 
    // a value-type that the Equals() method uses a bitwise compare
    if (obj1 is ValueType && obj2 is ValueType)
    {
      // The generic parameter is class-constrained, so this branch only matters for boxed values
      // passed in by the recursive calls.
      return obj1.Equals(obj2);
    }

    // The two Property Collections
    var properties1 = obj1.GetType();
    // The ignore list applies only at this level. It is not passed on to the recursive calls for
    // child objects.
    var ignoreList = new List<string>(ignore);

    // Iterate through each public property in obj1
    foreach (var info in properties1.GetProperties(BindingFlags.Instance | BindingFlags.Public))
    {
      // Check if property is in ignore list
      if (!ignoreList.Contains(info.Name) && info.GetIndexParameters().Length == 0)
      {
        // Get the property values
        object val1 =
          properties1.GetProperty(info.Name, info.PropertyType).GetValue(obj1, null);

        // The property is looked up on obj1's runtime type, so obj2 must be of that same type or
        // GetValue throws.
        object val2 =
            properties1.GetProperty(info.Name, info.PropertyType).GetValue(obj2, null);

        // A null value on either side is equal only when the other side is null too.
        if (val1 == null || val2 == null)
        {
          if (val1 != val2)
          {
            return false;
          }
          continue;
        }

        // Arrays are compared item by item in CompareArrays, not by reference.
        if (val1 is Array)
        {
          if (!CompareArrays(val1, val2))
          {
            return false;
          }
        }
        else if (val1 is ValueType || val1 is string)
        {
          // Use a bitwise compare for value-types
          if (!val1.Equals(val2))
          {
            return false;
          }
        }
        else
        {
          // Call this routine recursively for child objects
          if (!PropertiesEquals(val1, val2))
          {
            return false;
          }
        }
      }
    }

    // Properties did match
    return true;
  }

  /// <summary>
  /// The arguments are typed as object by the caller, so a non-array obj2 is reported as
  /// ArgumentException.
  /// </summary>
  private static bool CompareArrays<T>(T array1, T array2) where T : class
  {
    var arr1 = array1 as Array;
    var arr2 = array2 as Array;

    if (arr1 == null || arr2 == null)
    {
      throw new ArgumentException("Аргументы должны быть массивами");
    }
    // A length mismatch returns false without comparing any items.
    if (arr1.Length != arr2.Length)
    {
      return false;
    }

    for (int i = 0; i < arr1.Length; i++)
    {
      var item1 = arr1.GetValue(i);
      var item2 = arr2.GetValue(i);

      // Each item goes through PropertiesEquals, so value-type items use Equals and null items
      // throw.
      if (!PropertiesEquals(item1, item2))
      {
        return false;
      }
    }
    return true;
  }
}
