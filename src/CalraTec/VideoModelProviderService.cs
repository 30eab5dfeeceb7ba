namespace CalraTec
{
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Xml.Serialization;
    using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule;
    using SyteLin.RusGuard.DAL.Entities.Entity.Security;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetUserGroupsByUserIDResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [DebuggerStepThroughAttribute()]
    public class GetUserGroupsByUserIDResponse
    {
        [XmlElement(IsNullable = true)]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public LUserGroupsData GetUserGroupsByUserIDResult;
        public GetUserGroupsByUserIDResponse()
        {
        }
        public GetUserGroupsByUserIDResponse(LUserGroupsData GetUserGroupsByUserIDResult)
        {
            this.GetUserGroupsByUserIDResult = GetUserGroupsByUserIDResult;
        }
    }

    [MessageContract(WrapperName = "GetUsersByUserGroupID", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class GetUsersByUserGroupIDRequest
    {
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public string userGroupID;

        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 1)]
        public int pageNumber;

        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 2)]
        public int pageSize;

        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 3)]
        public UserSortedColumn sortedColumn;

        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 4)]
        public SortOrder sortOrder;

        public GetUsersByUserGroupIDRequest()
        {
        }

        public GetUsersByUserGroupIDRequest(string userGroupID, int pageNumber, int pageSize, UserSortedColumn sortedColumn, SortOrder sortOrder)
        {
            this.userGroupID = userGroupID;
            this.pageNumber = pageNumber;
            this.pageSize = pageSize;
            this.sortedColumn = sortedColumn;
            this.sortOrder = sortOrder;
        }
    }

    [MessageContract(WrapperName = "GetUsersByUserGroupIDResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetUsersByUserGroupIDResponse
    {
        [XmlElement(IsNullable = true)]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public LUsersData GetUsersByUserGroupIDResult;
        public GetUsersByUserGroupIDResponse()
        {
        }
        public GetUsersByUserGroupIDResponse(LUsersData GetUsersByUserGroupIDResult)
        {
            this.GetUsersByUserGroupIDResult = GetUsersByUserGroupIDResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetClaim", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    public class GetClaimRequest
    {
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public string claimId;

        public GetClaimRequest()
        {
        }

        public GetClaimRequest(string claimId)
        {
            this.claimId = claimId;
        }
    }

    [MessageContract(WrapperName = "GetClaimResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class GetClaimResponse
    {
        [XmlElement(IsNullable = true)]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public ClaimInfo GetClaimResult;
        public GetClaimResponse()
        {
        }
        public GetClaimResponse(ClaimInfo GetClaimResult)
        {
            this.GetClaimResult = GetClaimResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContract(WrapperName = "GetClaimsForUserGroup", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    public class GetClaimsForUserGroupRequest
    {
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public string userGroupId;

        public GetClaimsForUserGroupRequest()
        {
        }

        public GetClaimsForUserGroupRequest(string userGroupId)
        {
            this.userGroupId = userGroupId;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetClaimsForUserGroupResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [DebuggerStepThroughAttribute()]
    public class GetClaimsForUserGroupResponse
    {
        [XmlArray(IsNullable = true)]
        [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Security")]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public ClaimInfo[] GetClaimsForUserGroupResult;
        public GetClaimsForUserGroupResponse()
        {
        }
        public GetClaimsForUserGroupResponse(ClaimInfo[] GetClaimsForUserGroupResult)
        {
            this.GetClaimsForUserGroupResult = GetClaimsForUserGroupResult;
        }
    }

    [MessageContract(WrapperName = "GetClaimsForUserByUserId", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetClaimsForUserByUserIdRequest
    {
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public string userId;

        public GetClaimsForUserByUserIdRequest()
        {
        }

        public GetClaimsForUserByUserIdRequest(string userId)
        {
            this.userId = userId;
        }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetClaimsForUserByUserIdResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetClaimsForUserByUserIdResponse
    {
        [XmlArray(IsNullable = true)]
        [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Security")]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public ClaimInfo[] GetClaimsForUserByUserIdResult;
        public GetClaimsForUserByUserIdResponse()
        {
        }
        public GetClaimsForUserByUserIdResponse(ClaimInfo[] GetClaimsForUserByUserIdResult)
        {
            this.GetClaimsForUserByUserIdResult = GetClaimsForUserByUserIdResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "GetClaimsForUserByUserLogin", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetClaimsForUserByUserLoginRequest
    {
        [XmlElement(IsNullable = true)]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public string login;

        public GetClaimsForUserByUserLoginRequest()
        {
        }

        public GetClaimsForUserByUserLoginRequest(string login)
        {
            this.login = login;
        }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetClaimsForUserByUserLoginResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetClaimsForUserByUserLoginResponse
    {
        [XmlArray(IsNullable = true)]
        [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Security")]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public ClaimInfo[] GetClaimsForUserByUserLoginResult;
        public GetClaimsForUserByUserLoginResponse()
        {
        }
        public GetClaimsForUserByUserLoginResponse(ClaimInfo[] GetClaimsForUserByUserLoginResult)
        {
            this.GetClaimsForUserByUserLoginResult = GetClaimsForUserByUserLoginResult;
        }
    }

    [MessageContract(WrapperName = "GetAcsDaySchedulesResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetAcsDaySchedulesResponse
    {
        [XmlArray(IsNullable = true)]
        [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule")]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public AcsDaySchedule[] GetAcsDaySchedulesResult;
        public GetAcsDaySchedulesResponse()
        {
        }
        public GetAcsDaySchedulesResponse(AcsDaySchedule[] GetAcsDaySchedulesResult)
        {
            this.GetAcsDaySchedulesResult = GetAcsDaySchedulesResult;
        }
    }

    [MessageContract(WrapperName = "GetAcsDaySchedulesByOwner", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class GetAcsDaySchedulesByOwnerRequest
    {
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public AcsScheduleOwnerType owner;

        public GetAcsDaySchedulesByOwnerRequest()
        {
        }

        public GetAcsDaySchedulesByOwnerRequest(AcsScheduleOwnerType owner)
        {
            this.owner = owner;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetAcsDaySchedule", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    public class GetAcsDayScheduleRequest
    {
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public string id;

        public GetAcsDayScheduleRequest()
        {
        }

        public GetAcsDayScheduleRequest(string id)
        {
            this.id = id;
        }
    }

    [MessageContract(WrapperName = "GetAcsDayScheduleResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetAcsDayScheduleResponse
    {
        [XmlElement(IsNullable = true)]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public AcsDaySchedule GetAcsDayScheduleResult;
        public GetAcsDayScheduleResponse()
        {
        }
        public GetAcsDayScheduleResponse(AcsDaySchedule GetAcsDayScheduleResult)
        {
            this.GetAcsDayScheduleResult = GetAcsDayScheduleResult;
        }
    }

    [MessageContract(WrapperName = "GetAcsDayScheduleByOwner", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetAcsDayScheduleByOwnerRequest
    {
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public string id;

        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 1)]
        public AcsScheduleOwnerType owner;

        public GetAcsDayScheduleByOwnerRequest()
        {
        }

        public GetAcsDayScheduleByOwnerRequest(string id, AcsScheduleOwnerType owner)
        {
            this.id = id;
            this.owner = owner;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContract(WrapperName = "GetAcsDayScheduleByOwnerResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    public class GetAcsDayScheduleByOwnerResponse
    {
        [XmlElement(IsNullable = true)]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public AcsDaySchedule GetAcsDayScheduleByOwnerResult;
        public GetAcsDayScheduleByOwnerResponse()
        {
        }
        public GetAcsDayScheduleByOwnerResponse(AcsDaySchedule GetAcsDayScheduleByOwnerResult)
        {
            this.GetAcsDayScheduleByOwnerResult = GetAcsDayScheduleByOwnerResult;
        }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    [MessageContract(WrapperName = "GetAcsMultiDaySchedules", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetAcsMultiDaySchedulesRequest
    {
        public GetAcsMultiDaySchedulesRequest()
        {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetAcsMultiDaySchedulesResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [DebuggerStepThroughAttribute()]
    public class GetAcsMultiDaySchedulesResponse
    {
        [XmlArray(IsNullable = true)]
        [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule")]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public AcsMultiDaySchedule[] GetAcsMultiDaySchedulesResult;
        public GetAcsMultiDaySchedulesResponse()
        {
        }
        public GetAcsMultiDaySchedulesResponse(AcsMultiDaySchedule[] GetAcsMultiDaySchedulesResult)
        {
            this.GetAcsMultiDaySchedulesResult = GetAcsMultiDaySchedulesResult;
        }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetAcsMultiDaySchedule", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetAcsMultiDayScheduleRequest
    {
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public string id;

        public GetAcsMultiDayScheduleRequest()
        {
        }

        public GetAcsMultiDayScheduleRequest(string id)
        {
            this.id = id;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContract(WrapperName = "GetAcsMultiDayScheduleResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [DebuggerStepThroughAttribute()]
    public class GetAcsMultiDayScheduleResponse
    {
        [XmlElement(IsNullable = true)]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public AcsMultiDaySchedule GetAcsMultiDayScheduleResult;
        public GetAcsMultiDayScheduleResponse()
        {
        }
        public GetAcsMultiDayScheduleResponse(AcsMultiDaySchedule GetAcsMultiDayScheduleResult)
        {
            this.GetAcsMultiDayScheduleResult = GetAcsMultiDayScheduleResult;
        }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetAcsWeekSlimSchedules", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetAcsWeekSlimSchedulesRequest
    {
        public GetAcsWeekSlimSchedulesRequest()
        {
        }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetAcsWeekFullSchedulesResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    public class GetAcsWeekFullSchedulesResponse
    {
        [XmlArray(IsNullable = true)]
        [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule")]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public AcsWeekScheduleFull[] GetAcsWeekFullSchedulesResult;
        public GetAcsWeekFullSchedulesResponse()
        {
        }
        public GetAcsWeekFullSchedulesResponse(AcsWeekScheduleFull[] GetAcsWeekFullSchedulesResult)
        {
            this.GetAcsWeekFullSchedulesResult = GetAcsWeekFullSchedulesResult;
        }
    }

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetAcsWeekSchedule", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetAcsWeekScheduleRequest
    {
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public string id;

        public GetAcsWeekScheduleRequest()
        {
        }

        public GetAcsWeekScheduleRequest(string id)
        {
            this.id = id;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [MessageContract(WrapperName = "GetAcsWeekScheduleResponse", WrapperNamespace = "http://www.rusguardsecurity.ru", IsWrapped = true)]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetAcsWeekScheduleResponse
    {
        [XmlElement(IsNullable = true)]
        [MessageBodyMember(Namespace = "http://www.rusguardsecurity.ru", Order = 0)]
        public AcsWeekScheduleFull GetAcsWeekScheduleResult;
        public GetAcsWeekScheduleResponse()
        {
        }
        public GetAcsWeekScheduleResponse(AcsWeekScheduleFull GetAcsWeekScheduleResult)
        {
            this.GetAcsWeekScheduleResult = GetAcsWeekScheduleResult;
        }
    }
}
