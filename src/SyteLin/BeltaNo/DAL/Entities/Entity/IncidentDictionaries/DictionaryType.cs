#pragma warning disable 1591

namespace SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries {
    
    
    /// <summary>
    /// There are no comments for SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries.DictionaryType in the schema.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DictionaryType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entitie" +
        "s.Entity.IncidentDictionaries")]
    public enum DictionaryType : int {
        
        /// <summary>
        /// There are no comments for DocumentType in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DocumentType = 0,
        
        /// <summary>
        /// There are no comments for Significance in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Significance = 1,
        
        /// <summary>
        /// There are no comments for Position in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Position = 2,
        
        /// <summary>
        /// There are no comments for Location in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Location = 3,
        
        /// <summary>
        /// There are no comments for LocationClarification in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LocationClarification = 4,
        
        /// <summary>
        /// There are no comments for SecurityGroup in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SecurityGroup = 5,
        
        /// <summary>
        /// There are no comments for IncidentType in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IncidentType = 6,
        
        /// <summary>
        /// There are no comments for IncidentNature in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IncidentNature = 7,
        
        /// <summary>
        /// There are no comments for TheftMethod in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TheftMethod = 8,
        
        /// <summary>
        /// There are no comments for Organization in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Organization = 9,
        
        /// <summary>
        /// There are no comments for Subdivision in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Subdivision = 10,
        
        /// <summary>
        /// There are no comments for StatusOfPerson in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StatusOfPerson = 11,
        
        /// <summary>
        /// There are no comments for Punishment in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Punishment = 12,
        
        /// <summary>
        /// There are no comments for Detention in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Detention = 13,
        
        /// <summary>
        /// There are no comments for WhoTransferredWealth in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WhoTransferredWealth = 14,
        
        /// <summary>
        /// There are no comments for WhoTransferredDocument in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WhoTransferredDocument = 15,
        
        /// <summary>
        /// There are no comments for WhoTransferredDecisionDocument in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WhoTransferredDecisionDocument = 16,
        
        /// <summary>
        /// There are no comments for PersonalDocumentType in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PersonalDocumentType = 17,
        
        /// <summary>
        /// There are no comments for DecisionDocumentType in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DecisionDocumentType = 18,
        
        /// <summary>
        /// There are no comments for FinalPunishment in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FinalPunishment = 19,
        
        /// <summary>
        /// There are no comments for ExtraFinalPunishment in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExtraFinalPunishment = 20,
        
        /// <summary>
        /// There are no comments for Measure in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Measure = 21,
        
        /// <summary>
        /// There are no comments for Tangibles in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Tangibles = 22,
        
        /// <summary>
        /// There are no comments for OrganizationType in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrganizationType = 23,
        
        /// <summary>
        /// There are no comments for VehicleType in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VehicleType = 24,
        
        /// <summary>
        /// There are no comments for Branch in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Branch = 25,
    }
}
#pragma warning restore 1591
