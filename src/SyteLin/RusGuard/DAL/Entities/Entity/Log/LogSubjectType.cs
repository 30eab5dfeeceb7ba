namespace SyteLin.RusGuard.DAL.Entities.Entity.Log
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Тип объекта, с которым связано сообщение журнала
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="LogSubjectType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Log" +
        "")]
    public enum LogSubjectType
    {
        
        /// <summary>
        /// Нет объекта
        /// </summary>
        [EnumMember()]
        None = 0,
        
        /// <summary>
        /// Оператор
        /// </summary>
        [EnumMember()]
        Operator = 1,
        
        /// <summary>
        /// Группа операторов
        /// </summary>
        [EnumMember()]
        OperatorGroup = 2,
        
        /// <summary>
        /// Сотрудник ACS
        /// </summary>
        [EnumMember()]
        Employee = 3,
        
        /// <summary>
        /// Группа сотрудников
        /// </summary>
        [EnumMember()]
        EmployeeGroup = 4,
    }
}
