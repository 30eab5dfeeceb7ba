using System;
using System.ComponentModel;
using System.Reflection;
using Localization;

namespace Gardalor.Events
{
    /// <summary>An enum's value as an int field holds it (EventEnumDescriptionForIntField), with its translated description.</summary>
    public class EnumDescriptionWithIntValue
    {
        public EnumDescriptionWithIntValue(int value, string description)
        {
            Value = value;
            Description = description;
        }

        public int Value { get; private set; }

        /// <summary>Empty when the value is no member of the enum or has no description.</summary>
        public string Description { get; private set; }

        public override string ToString()
        {
            return Description;
        }
    }

    public static class EnumDescriptionUtils
    {
        /// <summary>The member of the enum type with the value: its [Description] key translated by the manager.</summary>
        public static EnumDescriptionWithIntValue GetEnumDescriptionFromIntValue(Type enumType, int value, ILocalizationManager localizationManager)
        {
            var name = Enum.GetName(enumType, value);
            var attribute = name == null ? null : enumType.GetField(name).GetCustomAttribute<DescriptionAttribute>();
            var description = attribute == null ? string.Empty
                : localizationManager != null ? localizationManager.Translate(attribute.Description) : attribute.Description;
            return new EnumDescriptionWithIntValue(value, description);
        }
    }
}
