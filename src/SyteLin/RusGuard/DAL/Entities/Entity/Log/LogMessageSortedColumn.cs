namespace SyteLin.RusGuard.DAL.Entities.Entity.Log
{
    using System;
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Колонка сообщений журнала для сортировки
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="LogMessageSortedColumn", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Log" +
        "")]
    public enum LogMessageSortedColumn
    {
        
        /// <summary>
        /// По умолчанию (Нет сортировки)
        /// </summary>
        [EnumMember()]
        None = 0,
        
        /// <summary>
        /// По индетификатору
        /// </summary>
        [EnumMember()]
        Id = 1,
        
        /// <summary>
        /// По дате и времени
        /// </summary>
        [EnumMember()]
        DateTime = 2,
        
        /// <summary>
        /// По типу сообщения
        /// </summary>
        [EnumMember()]
        LogMessageType = 3,
        
        /// <summary>
        /// По подтипу сообщения
        /// </summary>
        [EnumMember()]
        LogMessageSubType = 4,
        
        /// <summary>
        /// По краткому сообщению
        /// </summary>
        [EnumMember()]
        Message = 5,
        
        /// <summary>
        /// По полному сообщению
        /// </summary>
        [EnumMember()]
        Details = 6,
    }
}
