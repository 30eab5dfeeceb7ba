namespace SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Владелец привязанных рабочих зон. Себя или родителя
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="WorkZonesOwner", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking" +
        "")]
    public enum WorkZonesOwner
    {
        
        /// <summary>
        /// Родитель
        /// </summary>
        [EnumMember()]
        Parent = 0,
        
        /// <summary>
        /// Сам разметчик
        /// </summary>
        [EnumMember()]
        Self = 1,
    }
}
