#pragma warning disable 1591

namespace SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation {
    
    
    /// <summary>
    /// There are no comments for SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation.SmtpEncryptionType in the schema.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SmtpEncryptionType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entitie" +
        "s.Entity.ContactInformation")]
    public enum SmtpEncryptionType : int {
        
        /// <summary>
        /// There are no comments for NotRequired in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotRequired = 0,
        
        /// <summary>
        /// There are no comments for SSL in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SSL = 1,
        
        /// <summary>
        /// There are no comments for TLS in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TLS = 2,
        
        /// <summary>
        /// There are no comments for Auto in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Auto = 3,
    }
}
#pragma warning restore 1591
