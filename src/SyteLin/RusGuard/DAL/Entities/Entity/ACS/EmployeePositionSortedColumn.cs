namespace SyteLin.RusGuard.DAL.Entities.Entity.ACS
{
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Колонка сортировки для должностей
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="EmployeePositionSortedColumn", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS" +
        "")]
    public enum EmployeePositionSortedColumn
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
        /// По комментарию
        /// </summary>
        [EnumMember()]
        Comment = 2,
    }
}
