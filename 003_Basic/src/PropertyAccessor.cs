/*
 * Reads a property value by reflection, preferring the property named newPropName and falling back
 * to oldPropName, so callers work with whichever name the runtime type exposes.
 */
using System;
using System.Reflection;

internal static class PropertyAccessor
{
    public static object GetPropertyValue(object obj, string newPropName, string oldPropName)
    {
        if (obj == null)
        {
            throw new ArgumentNullException("obj");
        }
        if (string.IsNullOrEmpty(newPropName))
        {
            throw new ArgumentNullException("newPropName");
        }
        if (string.IsNullOrEmpty(oldPropName))
        {
            throw new ArgumentNullException("oldPropName");
        }

        // GetProperty without binding flags sees public instance and static properties only.
        PropertyInfo newProperty = obj.GetType().GetProperty(newPropName);
        PropertyInfo oldProperty = obj.GetType().GetProperty(oldPropName);

        if (oldProperty == null && newProperty == null)
        {
            // Thrown only when neither name resolves.
            throw new MissingMethodException(string.Format("Не удалось найти свойства {0} или {1} в {2}", newPropName, oldPropName, obj.GetType()));
        }

        if (newProperty != null)
        {
            return newProperty.GetValue(obj, null);
        }

        return oldProperty.GetValue(obj, null);
    }
}
