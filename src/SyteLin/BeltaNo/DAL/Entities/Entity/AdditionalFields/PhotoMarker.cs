#pragma warning disable 1591

namespace SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields {
    
    
    /// <summary>
    /// There are no comments for SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.PhotoMarker in the schema.
    /// </summary>
    [System.FlagsAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PhotoMarker", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.AdditionalFields")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum PhotoMarker : short {
        
        /// <summary>
        /// There are no comments for None in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <summary>
        /// There are no comments for Biometric in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Biometric = 1,
    }
}
#pragma warning restore 1591
