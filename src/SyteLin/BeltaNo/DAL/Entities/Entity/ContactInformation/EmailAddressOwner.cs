#pragma warning disable 1591

namespace SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation {
    
    
    /// <summary>
    /// There are no comments for SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation.EmailAddressOwner in the schema.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="EmailAddressOwner", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities" +
        ".Entity.ContactInformation")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum EmailAddressOwner : int {
        
        /// <summary>
        /// There are no comments for Employee in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Employee = 0,
    }
}
#pragma warning restore 1591
