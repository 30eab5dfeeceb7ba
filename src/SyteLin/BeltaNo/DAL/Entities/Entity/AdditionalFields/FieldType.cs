#pragma warning disable 1591

namespace SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields {
    
    
    /// <summary>
    /// There are no comments for SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.FieldType in the schema.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FieldType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.AdditionalFields")]
    public enum FieldType : int {
        
        /// <summary>
        /// There are no comments for String in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        String = 0,
        
        /// <summary>
        /// There are no comments for Integer in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Integer = 1,
        
        /// <summary>
        /// There are no comments for Double in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Double = 2,
        
        /// <summary>
        /// There are no comments for DateTime in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DateTime = 3,
        
        /// <summary>
        /// There are no comments for Color in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Color = 4,
        
        /// <summary>
        /// There are no comments for List in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        List = 5,
    }
}
#pragma warning restore 1591
