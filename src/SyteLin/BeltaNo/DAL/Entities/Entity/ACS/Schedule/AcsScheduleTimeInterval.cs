#pragma warning disable 1591

namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule {
    
    
    /// <summary>
    /// There are no comments for SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleType in the schema.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsScheduleType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.ACS.Schedule")]
    public enum AcsScheduleType : int {
        
        /// <summary>
        /// There are no comments for Day in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Day = 0,
        
        /// <summary>
        /// There are no comments for MultiDay in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MultiDay = 1,
        
        /// <summary>
        /// There are no comments for Week in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Week = 2,
    }
    
    /// <summary>
    /// There are no comments for SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsTimeIntervalType in the schema.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsTimeIntervalType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities." +
        "Entity.ACS.Schedule")]
    public enum AcsTimeIntervalType : int {
        
        /// <summary>
        /// There are no comments for Pass in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pass = 0,
        
        /// <summary>
        /// There are no comments for Entry in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Entry = 1,
        
        /// <summary>
        /// There are no comments for Exit in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Exit = 2,
        
        /// <summary>
        /// There are no comments for Service in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Service = 3,
    }
    
    /// <summary>
    /// There are no comments for SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleOwnerType in the schema.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsScheduleOwnerType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities" +
        ".Entity.ACS.Schedule")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum AcsScheduleOwnerType : int {
        
        /// <summary>
        /// There are no comments for ACSSchedule in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ACSSchedule = 0,
        
        /// <summary>
        /// There are no comments for ReactionSchedule in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReactionSchedule = 1,
    }
    
    /// <summary>
    /// There are no comments for SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleBuiltInType in the schema.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsScheduleBuiltInType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entitie" +
        "s.Entity.ACS.Schedule")]
    public enum AcsScheduleBuiltInType : int {
        
        /// <summary>
        /// There are no comments for Custom in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Custom = 0,
        
        /// <summary>
        /// There are no comments for Always in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Always = 1,
        
        /// <summary>
        /// There are no comments for Never in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Never = 2,
        
        /// <summary>
        /// There are no comments for General in the schema.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        General = 3,
    }
}
#pragma warning restore 1591
