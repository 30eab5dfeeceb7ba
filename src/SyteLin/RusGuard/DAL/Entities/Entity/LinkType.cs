namespace SyteLin.RusGuard.DAL.Entities.Entity
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Тип связываемого объекта
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="LinkType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity")]
    public enum LinkType
    {
        
        /// <summary>
        /// Подсеть к сети
        /// </summary>
        [EnumMember()]
        NetworkToSubnetwork = 0,
        
        /// <summary>
        /// Зона к контроллеру
        /// </summary>
        [EnumMember()]
        ZoneToDriver = 1,
    }
}
