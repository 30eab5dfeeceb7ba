namespace SyteLin.RusGuard.DAL.Entities.Entity.Security
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Колонка сортировки для групп пользователей
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="UserGroupSortedColumn", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Security" +
        "")]
    public enum UserGroupSortedColumn
    {
        
        /// <summary>
        /// По умолчанию (Нет сортировки)
        /// </summary>
        [EnumMember()]
        None = 0,
        
        /// <summary>
        /// По имени
        /// </summary>
        [EnumMember()]
        Name = 1,
        
        /// <summary>
        /// По описанию
        /// </summary>
        [EnumMember()]
        Description = 2,
    }
}
