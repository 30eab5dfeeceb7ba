namespace CalraTec {
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByResourceIDResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetTagsByResourceIDResponse {
    
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entit" +
        "y.Tag")]
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public ResourceTagsData[] GetTagsByResourceIDResult;
    
    public GetTagsByResourceIDResponse() {
    }
    
    public GetTagsByResourceIDResponse(ResourceTagsData[] GetTagsByResourceIDResult) {
      this.GetTagsByResourceIDResult = GetTagsByResourceIDResult;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFilterTagsByResourceIDResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFilterTagsByResourceIDResponse {
    
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entit" +
        "y.Tag")]
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public ResourceFilterTagsData[] GetFilterTagsByResourceIDResult;
    
    public GetFilterTagsByResourceIDResponse() {
    }
    
    public GetFilterTagsByResourceIDResponse(ResourceFilterTagsData[] GetFilterTagsByResourceIDResult) {
      this.GetFilterTagsByResourceIDResult = GetFilterTagsByResourceIDResult;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFilterTagsForResourcesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFilterTagsForResourcesResponse {
    
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entit" +
        "y.Tag")]
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public ResourceFilterTagsData[] GetFilterTagsForResourcesResult;
    
    public GetFilterTagsForResourcesResponse() {
    }
    
    public GetFilterTagsForResourcesResponse(ResourceFilterTagsData[] GetFilterTagsForResourcesResult) {
      this.GetFilterTagsForResourcesResult = GetFilterTagsForResourcesResult;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetTags", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetTagsRequest {
    
    public GetTagsRequest() {
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetTagsResponse {
    
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entit" +
        "y.Tag")]
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public TagFullInfo[] GetTagsResult;
    
    public GetTagsResponse() {
    }
    
    public GetTagsResponse(TagFullInfo[] GetTagsResult) {
      this.GetTagsResult = GetTagsResult;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFilterTags", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFilterTagsRequest {
    
    public GetFilterTagsRequest() {
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFilterTagsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFilterTagsResponse {
    
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entit" +
        "y.Tag")]
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public FilterTagFullInfo[] GetFilterTagsResult;
    
    public GetFilterTagsResponse() {
    }
    
    public GetFilterTagsResponse(FilterTagFullInfo[] GetFilterTagsResult) {
      this.GetFilterTagsResult = GetFilterTagsResult;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFolders", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFavoriteFoldersRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public string userId;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string folderId;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> left_key;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
    public bool isIncludeChilds;
    
    public GetFavoriteFoldersRequest() {
    }
    
    public GetFavoriteFoldersRequest(string userId, string folderId, System.Nullable<int> left_key, bool isIncludeChilds) {
      this.userId = userId;
      this.folderId = folderId;
      this.left_key = left_key;
      this.isIncludeChilds = isIncludeChilds;
    }
  }

  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFoldersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFavoriteFoldersResponse {
    
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entit" +
        "y.FavoriteFolder")]
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public FavoriteFolderInfo[] GetFavoriteFoldersResult;
    
    public GetFavoriteFoldersResponse() {
    }
    
    public GetFavoriteFoldersResponse(FavoriteFolderInfo[] GetFavoriteFoldersResult) {
      this.GetFavoriteFoldersResult = GetFavoriteFoldersResult;
    }
  }

  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFoldersByWorkplace", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFavoriteFoldersByWorkplaceRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public string workpplaceId;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string folderId;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public System.Nullable<int> left_key;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
    public bool isIncludeChilds;
    
    public GetFavoriteFoldersByWorkplaceRequest() {
    }
    
    public GetFavoriteFoldersByWorkplaceRequest(string workpplaceId, string folderId, System.Nullable<int> left_key, bool isIncludeChilds) {
      this.workpplaceId = workpplaceId;
      this.folderId = folderId;
      this.left_key = left_key;
      this.isIncludeChilds = isIncludeChilds;
    }
  }

  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFoldersWithEmployeeGroups", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFavoriteFoldersWithEmployeeGroupsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public string userId;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string folderId;
    
    public GetFavoriteFoldersWithEmployeeGroupsRequest() {
    }
    
    public GetFavoriteFoldersWithEmployeeGroupsRequest(string userId, string folderId) {
      this.userId = userId;
      this.folderId = folderId;
    }
  }

  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFoldersWithEmployeeGroupsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFavoriteFoldersWithEmployeeGroupsResponse {
    
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entit" +
        "y.FavoriteFolder")]
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public FavoriteFolderInfoWithEmployeeGroup[] GetFavoriteFoldersWithEmployeeGroupsResult;
    
    public GetFavoriteFoldersWithEmployeeGroupsResponse() {
    }
    
    public GetFavoriteFoldersWithEmployeeGroupsResponse(FavoriteFolderInfoWithEmployeeGroup[] GetFavoriteFoldersWithEmployeeGroupsResult) {
      this.GetFavoriteFoldersWithEmployeeGroupsResult = GetFavoriteFoldersWithEmployeeGroupsResult;
    }
  }

  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFoldersWithEmployeeGroupsByWorkplace", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFavoriteFoldersWithEmployeeGroupsByWorkplaceRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public string workpplaceId;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string folderId;
    
    public GetFavoriteFoldersWithEmployeeGroupsByWorkplaceRequest() {
    }
    
    public GetFavoriteFoldersWithEmployeeGroupsByWorkplaceRequest(string workpplaceId, string folderId) {
      this.workpplaceId = workpplaceId;
      this.folderId = folderId;
    }
  }

  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFolderForEmployeeGroup", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFavoriteFolderForEmployeeGroupRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public string userId;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
    public string employeeGroupId;
    
    public GetFavoriteFolderForEmployeeGroupRequest() {
    }
    
    public GetFavoriteFolderForEmployeeGroupRequest(string userId, string employeeGroupId) {
      this.userId = userId;
      this.employeeGroupId = employeeGroupId;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFolderForEmployeeGroupResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFavoriteFolderForEmployeeGroupResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public FavoriteFolderInfo GetFavoriteFolderForEmployeeGroupResult;
    
    public GetFavoriteFolderForEmployeeGroupResponse() {
    }
    
    public GetFavoriteFolderForEmployeeGroupResponse(FavoriteFolderInfo GetFavoriteFolderForEmployeeGroupResult) {
      this.GetFavoriteFolderForEmployeeGroupResult = GetFavoriteFolderForEmployeeGroupResult;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFolderForEmployeeGroupByWorkplace", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFavoriteFolderForEmployeeGroupByWorkplaceRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public string workpplaceId;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
    public string employeeGroupId;
    
    public GetFavoriteFolderForEmployeeGroupByWorkplaceRequest() {
    }
    
    public GetFavoriteFolderForEmployeeGroupByWorkplaceRequest(string workpplaceId, string employeeGroupId) {
      this.workpplaceId = workpplaceId;
      this.employeeGroupId = employeeGroupId;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFolderForEmployeeGroupByWorkplaceResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetFavoriteFolderForEmployeeGroupByWorkplaceResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public FavoriteFolderInfo GetFavoriteFolderForEmployeeGroupByWorkplaceResult;
    
    public GetFavoriteFolderForEmployeeGroupByWorkplaceResponse() {
    }
    
    public GetFavoriteFolderForEmployeeGroupByWorkplaceResponse(FavoriteFolderInfo GetFavoriteFolderForEmployeeGroupByWorkplaceResult) {
      this.GetFavoriteFolderForEmployeeGroupByWorkplaceResult = GetFavoriteFolderForEmployeeGroupByWorkplaceResult;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetUserPassesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetUserPassesResponse {
    
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entit" +
        "y.UserPass")]
    [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public UserPassSlimData[] GetUserPassesResult;
    
    public GetUserPassesResponse() {
    }
    
    public GetUserPassesResponse(UserPassSlimData[] GetUserPassesResult) {
      this.GetUserPassesResult = GetUserPassesResult;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="LoadUserPass", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class LoadUserPassRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public string id;
    
    public LoadUserPassRequest() {
    }
    
    public LoadUserPassRequest(string id) {
      this.id = id;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="LoadUserPassResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class LoadUserPassResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public UserPassFullData LoadUserPassResult;
    
    public LoadUserPassResponse() {
    }
    
    public LoadUserPassResponse(UserPassFullData LoadUserPassResult) {
      this.LoadUserPassResult = LoadUserPassResult;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetReactionsResponse {
    
    [System.Xml.Serialization.XmlArray(IsNullable=true)]
    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entit" +
        "y.Reaction")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public ReactionSlimInfo[] GetReactionsResult;
    
    public GetReactionsResponse() {
    }
    
    public GetReactionsResponse(ReactionSlimInfo[] GetReactionsResult) {
      this.GetReactionsResult = GetReactionsResult;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionFullInfo", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetReactionFullInfoRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public string id;
    
    public GetReactionFullInfoRequest() {
    }
    
    public GetReactionFullInfoRequest(string id) {
      this.id = id;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionFullInfoResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetReactionFullInfoResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public ReactionFullInfo GetReactionFullInfoResult;
    
    public GetReactionFullInfoResponse() {
    }
    
    public GetReactionFullInfoResponse(ReactionFullInfo GetReactionFullInfoResult) {
      this.GetReactionFullInfoResult = GetReactionFullInfoResult;
    }
  }
  
  [System.Diagnostics.DebuggerStepThrough()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeesOfReactionAction", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
  public partial class GetEmployeesOfReactionActionRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
    public string actionId;
    
    public GetEmployeesOfReactionActionRequest() {
    }
    
    public GetEmployeesOfReactionActionRequest(string actionId) {
      this.actionId = actionId;
    }
  }
}
