namespace SyteLin.RusGuard.DAL.Entities.Driver
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Тип результата операции
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="OperationResultType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Driver")]
    public enum OperationResultType
    {
        
        /// <summary>
        /// Успешно
        /// </summary>
        [EnumMember()]
        Success = 0,
        
        /// <summary>
        /// Ошибка
        /// </summary>
        [EnumMember()]
        Fault = 1,
    }
}
