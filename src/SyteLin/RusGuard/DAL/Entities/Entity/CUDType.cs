namespace SyteLin.RusGuard.DAL.Entities.Entity
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Тип действия над сущностью
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="CUDType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity")]
    public enum CUDType
    {
        
        /// <summary>
        /// Создать
        /// </summary>
        [EnumMember()]
        Create = 0,
        
        /// <summary>
        /// Удалить
        /// </summary>
        [EnumMember()]
        Delete = 1,
    }
}
