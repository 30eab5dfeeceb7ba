namespace PlateRecognition.Client.FileWindow
{
    /// <summary>
    /// The columns of a plate event's archive record that the archive window's raw query compares (the column numbers
    /// 091's unified search gives them in AutoSearchLogic).
    /// </summary>
    public enum PlateRecordFields
    {
        PlateString = 1,
        CarOwnerLastName = 9,
        CarOwnerFirstName = 10,
        CarOwnerPatronymic = 11,
        CarBrand = 12,
        CarColor = 13,
        CarAdditional = 14,
        Groups = 15,
        Direction = 16
    }
}
