// The colour and vehicle-type names of the Hanwha WisenetRoadAI plate events by the camera's id (PlateEventParser.cs):
// no file gives the names, so an id is shown as its number (EnumDescriptionProvider shows a value that is
// no member so).
public static class LocalizableNameEnums
{
    public enum ColorLocalizableNames { }

    public enum VehicleTypeLocalizableNames { }
}
