namespace SyteLin.BeltaNo.DAL.Entities.Entity.Workplace
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Kind of a workplace's favourite (WorkplaceSaveData.FavoriteType); nothing names a value.
    /// </summary>
    [DataContract]
    public enum FavoriteType
    {
    }

    /// <summary>
    /// Document whose name fields fill the employee's name (AcsConfiguratorSaveData.UseDefaultFIODocumentType); nothing names a value.
    /// </summary>
    [DataContract]
    public enum DocumentType
    {
    }
}
