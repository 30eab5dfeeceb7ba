using System.Runtime.Serialization;

/// <summary>
/// Kind of a customizable day (CustomizableDayInfo.Type); nothing names a value.
/// </summary>
[DataContract]
public enum CustomizableDayType
{
}
