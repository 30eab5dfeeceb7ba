/*
 * Extension method that turns an enum value into display text: a translated Description attribute
 * where one exists, otherwise the member's own name.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Gardalor;
using GUISDK;
using Localization;

namespace PlateRecognition.Client.Common
{
    static class EnumExt
    {
        public static string GetDescription(this Enum enumObj)
        {
            var attributes = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(false);

            if (attributes.Length == 0)
                return enumObj.ToString();

            // Only the first attribute on the member is checked; any other first attribute falls
            // back to the name.
            var attribute = attributes[0] as DescriptionAttribute;
            return attribute == null 
                ? enumObj.ToString()
                : LocalizationManager.Instance.Translate(attribute.Description);
        }
    }
}
