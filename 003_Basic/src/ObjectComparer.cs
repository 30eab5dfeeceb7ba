using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>Класс для работы с информацией о классах</summary>
internal class ObjectComparer
{
    #region public static bool PropertiesEquals<T>(T obj1, T obj2, params string[] ignore)
    /// <summary>
    /// Сравнивает свойства объектов любого типа
    /// </summary>
    /// <typeparam name="T">Класс объекта для сравнения</typeparam>
    /// <param name="obj1">Объект для сравнения</param>
    /// <param name="obj2">Объект для сравнения</param>
    /// <param name="ignore">Свойства для исключения</param>
    /// <returns>True - объекты равны, false - не равны</returns>
    public static bool PropertiesEquals<T>(T obj1, T obj2, params string[] ignore)
        where T : class
    {
        // Compares the public instance properties of two objects recursively, skipping names
        // listed in ignore. Nested class-typed values are compared by their own properties, not by
        // reference.
        if (obj1 == null)
            throw new ArgumentNullException("obj1");
        if (obj2 == null)
            throw new ArgumentNullException("obj2");

        // Only reachable when T is object and both arguments are boxed values. Boxed values are
        // compared with Equals, not property by property.
        if (obj1 is ValueType && obj2 is ValueType)
            return obj1.Equals(obj2);

        // The runtime type of obj1 supplies the property list, so obj2 must have the same
        // properties with the same types.
        Type type = obj1.GetType();
        List<string> ignores = new List<string>(ignore);
        PropertyInfo[] propertys = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (var property in propertys)
        {
            if (ignores.Contains(property.Name))
                continue;

            // A null property value on either side is equal only when the other side is null too.
            object val1 = type.GetProperty(property.Name, property.PropertyType).GetValue(obj1, null);
            object val2 = type.GetProperty(property.Name, property.PropertyType).GetValue(obj2, null);

            if (val1 == null || val2 == null)
            {
                if (val1 != val2)
                    return false;
                continue;
            }

            // Only the type of val1 picks the comparison branch. Strings are compared with Equals,
            // like value types.
            if (val1 is Array)
            {
                if (!EnumrableEquals(val1, val2))
                    return false;
            }
            else if (!(val1 is ValueType) && !(val1 is string))
            {
                if (!PropertiesEquals(val1, val2))
                    return false;
            }
            else
            {
                if (!val1.Equals(val2))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Сравнивает свойства объектов - членов массива
    /// </summary>
    /// <typeparam name="T">Тип объектов массива</typeparam>
    /// <param name="a">Массив</param>
    /// <param name="b">Массив</param>
    /// <returns>True - массивы одинаковы</returns>
    private static bool EnumrableEquals<T>(T a, T b) where T : class
    {
        // Both arguments must be arrays. Elements are compared pairwise with PropertiesEquals, so
        // a null element throws.
        var a1 = a as Array;
        var b1 = b as Array;

        if (a1 == null || b1 == null)
            throw new ArgumentException("Аргументы должны быть массивами");

        if (a1.Length != b1.Length)
            return false;

        for (int i = 0; i < a1.Length; i++)
        {
            if (!PropertiesEquals(a1.GetValue(i), b1.GetValue(i)))
                return false;
        }

        return true;
    }
    #endregion
}
