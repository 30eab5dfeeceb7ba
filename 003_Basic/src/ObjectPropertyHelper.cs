/*
 * Reads a property value by reflection under either of two names, preferring newPropName. An empty
 * name is rejected like a null one. When neither property exists, MissingMethodException is
 * thrown.
 */
using System;
using System.Reflection;

internal static class ObjectPropertyHelper
{
    public static object GetPropertyValueByEitherName(object obj, string newPropName, string oldPropName)
    {
        if (obj == null)
            throw new ArgumentNullException("obj");
        
        if (string.IsNullOrEmpty(newPropName))
            throw new ArgumentNullException("newPropName");

        if (string.IsNullOrEmpty(oldPropName))
            throw new ArgumentNullException("oldPropName");

        var newProperty = obj.GetType().GetProperty(newPropName);
        var oldProperty = obj.GetType().GetProperty(oldPropName);

        if (oldProperty == null && newProperty == null)
            throw new MissingMethodException(string.Format("Не удалось найти свойства {0} или {1} в {2}", newPropName, oldPropName, obj.GetType()));

        // When both properties exist, the new name wins and the old one is never read.
        if (newProperty != null)
            return newProperty.GetValue(obj, null);
        else
            return oldProperty.GetValue(obj, null);
    }
}
