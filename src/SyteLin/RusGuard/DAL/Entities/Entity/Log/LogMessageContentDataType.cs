namespace SyteLin.RusGuard.DAL.Entities.Entity.Log
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Тип контента сообщения журнала. В зависимости от включенных компонентов в список будут включены
    /// соответствующие значения. 
    /// IVideonLocalArchiveRecord - для записи в РМ IVideonLocalArchive,
    /// IVideonAccountArchiveRecord - для записи в РМ IVideonAccountArchive
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="LogMessageContentDataType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Log" +
        "")]
    public enum LogMessageContentDataType
    {
        
        /// <summary>
        /// Тип контента IVideonLocalArchive
        /// </summary>
        [EnumMember()]
        IVideonLocalArchiveRecord = 0,
        
        /// <summary>
        /// Тип контента IVideonAccountArchive
        /// </summary>
        [EnumMember()]
        IVideonAccountArchiveRecord = 1,
    }
}
