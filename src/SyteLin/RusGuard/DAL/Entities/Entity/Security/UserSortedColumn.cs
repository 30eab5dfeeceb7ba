namespace SyteLin.RusGuard.DAL.Entities.Entity.Security
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Колонка сортировки для пользователей
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="UserSortedColumn", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Security" +
        "")]
    public enum UserSortedColumn
    {
        
        /// <summary>
        /// По умолчанию (Нет сортировки)
        /// </summary>
        [EnumMember()]
        None = 0,
        
        /// <summary>
        /// По логину
        /// </summary>
        [EnumMember()]
        Login = 1,
        
        /// <summary>
        /// По полному имени
        /// </summary>
        [EnumMember()]
        FullName = 2,
        
        /// <summary>
        /// По описанию
        /// </summary>
        [EnumMember()]
        Description = 3,
    }
}
