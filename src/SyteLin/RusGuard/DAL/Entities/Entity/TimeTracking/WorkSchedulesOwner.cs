namespace SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Владелец привязанных графиков. Себя или родителя
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="WorkSchedulesOwner", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking" +
        "")]
    public enum WorkSchedulesOwner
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
