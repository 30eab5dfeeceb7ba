namespace SyteLin.RusGuard.DAL.Entities.Entity.Log
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Тип сообщения
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="LogMsgType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Log" +
        "")]
    public enum LogMsgType
    {
        
        /// <summary>
        /// Не известно
        /// </summary>
        [EnumMember()]
        Default = 0,
        
        /// <summary>
        /// Информация
        /// </summary>
        [EnumMember()]
        Information = 1,
        
        /// <summary>
        /// Предупреждение
        /// </summary>
        [EnumMember()]
        Warning = 2,
        
        /// <summary>
        /// Ошибка
        /// </summary>
        [EnumMember()]
        Error = 3,
        
        /// <summary>
        /// Авария
        /// </summary>
        [EnumMember()]
        Alarm = 4,
    }
}
