namespace SyteLin.RusGuard.DAL.Entities.Driver
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Тип операции
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="OperationType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Driver")]
    public enum OperationType
    {
        
        /// <summary>
        /// Вызов метода
        /// </summary>
        [EnumMember()]
        MethodInvoke = 0,
    }
}
