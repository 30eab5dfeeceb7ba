#pragma warning disable 1591

namespace SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields {
    
    
    /// <summary>
    /// There are no comments for SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.SavedFieldContext in the schema.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SavedFieldContext", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.E" +
        "ntity.AdditionalFields")]
    [System.FlagsAttribute()]
    public enum SavedFieldContext : int {
        
        /// <summary>
        /// There are no comments for None in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <summary>
        /// There are no comments for Employee in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Employee = 1,
        
        /// <summary>
        /// There are no comments for EmployeeGroup in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmployeeGroup = 2,
    }
}
#pragma warning restore 1591
