#pragma warning disable 1591

namespace CalraTec {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LNetworkConfigurationServiceClient : System.ServiceModel.ClientBase<ILNetworkConfigurationService>, ILNetworkConfigurationService {
        
        public LNetworkConfigurationServiceClient() {
        }
        
        public LNetworkConfigurationServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LNetworkConfigurationServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LNetworkConfigurationServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LNetworkConfigurationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void RemoveBranch(System.Guid id) {
            base.Channel.RemoveBranch(id);
        }
        
        public System.Threading.Tasks.Task RemoveBranchAsync(System.Guid id) {
            return base.Channel.RemoveBranchAsync(id);
        }
        
        public System.Guid AddPhoneNumber(SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.PhoneNumberOwner owner, System.Guid ownerId, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.PhoneNumberSaveData data, bool partOfCreateOperation) {
            return base.Channel.AddPhoneNumber(owner, ownerId, data, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddPhoneNumberAsync(SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.PhoneNumberOwner owner, System.Guid ownerId, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.PhoneNumberSaveData data, bool partOfCreateOperation) {
            return base.Channel.AddPhoneNumberAsync(owner, ownerId, data, partOfCreateOperation);
        }
        
        public void SavePhoneNumber(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.PhoneNumberSaveData data, bool partOfCreateOperation) {
            base.Channel.SavePhoneNumber(id, data, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SavePhoneNumberAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.PhoneNumberSaveData data, bool partOfCreateOperation) {
            return base.Channel.SavePhoneNumberAsync(id, data, partOfCreateOperation);
        }
        
        public void RemovePhoneNumbers(System.Guid[] ids, bool partOfCreateOperation) {
            base.Channel.RemovePhoneNumbers(ids, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task RemovePhoneNumbersAsync(System.Guid[] ids, bool partOfCreateOperation) {
            return base.Channel.RemovePhoneNumbersAsync(ids, partOfCreateOperation);
        }
        
        public System.Guid AddEmailDistributionAddress(SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailDistributionAddressSaveData data) {
            return base.Channel.AddEmailDistributionAddress(data);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddEmailDistributionAddressAsync(SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailDistributionAddressSaveData data) {
            return base.Channel.AddEmailDistributionAddressAsync(data);
        }
        
        public void SaveEmailDistributionAddress(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailDistributionAddressSaveData data) {
            base.Channel.SaveEmailDistributionAddress(id, data);
        }
        
        public System.Threading.Tasks.Task SaveEmailDistributionAddressAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailDistributionAddressSaveData data) {
            return base.Channel.SaveEmailDistributionAddressAsync(id, data);
        }
        
        public void RemoveEmailDistributionAddresses(System.Guid[] ids) {
            base.Channel.RemoveEmailDistributionAddresses(ids);
        }
        
        public System.Threading.Tasks.Task RemoveEmailDistributionAddressesAsync(System.Guid[] ids) {
            return base.Channel.RemoveEmailDistributionAddressesAsync(ids);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderInfo AddFavoriteFolder(SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderSaveData data) {
            return base.Channel.AddFavoriteFolder(data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderInfo> AddFavoriteFolderAsync(SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderSaveData data) {
            return base.Channel.AddFavoriteFolderAsync(data);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderInfo AddFavoriteFolderByWorplace(SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderSaveData data) {
            return base.Channel.AddFavoriteFolderByWorplace(data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderInfo> AddFavoriteFolderByWorplaceAsync(SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderSaveData data) {
            return base.Channel.AddFavoriteFolderByWorplaceAsync(data);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderInfo SaveFavoriteFolder(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderSaveData data) {
            return base.Channel.SaveFavoriteFolder(id, data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderInfo> SaveFavoriteFolderAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderSaveData data) {
            return base.Channel.SaveFavoriteFolderAsync(id, data);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderInfo MoveFavoriteFolder(System.Guid userId, System.Guid folderId, System.Nullable<System.Guid> parentId, System.Nullable<System.Guid> beforeFolderId, System.Nullable<System.Guid> afterFolderId) {
            return base.Channel.MoveFavoriteFolder(userId, folderId, parentId, beforeFolderId, afterFolderId);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderInfo> MoveFavoriteFolderAsync(System.Guid userId, System.Guid folderId, System.Nullable<System.Guid> parentId, System.Nullable<System.Guid> beforeFolderId, System.Nullable<System.Guid> afterFolderId) {
            return base.Channel.MoveFavoriteFolderAsync(userId, folderId, parentId, beforeFolderId, afterFolderId);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderInfo MoveFavoriteFolderByWorkplace(System.Guid workplaceId, System.Guid folderId, System.Nullable<System.Guid> parentId, System.Nullable<System.Guid> beforeFolderId, System.Nullable<System.Guid> afterFolderId) {
            return base.Channel.MoveFavoriteFolderByWorkplace(workplaceId, folderId, parentId, beforeFolderId, afterFolderId);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.FavoriteFolder.FavoriteFolderInfo> MoveFavoriteFolderByWorkplaceAsync(System.Guid workplaceId, System.Guid folderId, System.Nullable<System.Guid> parentId, System.Nullable<System.Guid> beforeFolderId, System.Nullable<System.Guid> afterFolderId) {
            return base.Channel.MoveFavoriteFolderByWorkplaceAsync(workplaceId, folderId, parentId, beforeFolderId, afterFolderId);
        }
        
        public void RemoveFavoriteFolder(System.Guid userId, System.Guid id) {
            base.Channel.RemoveFavoriteFolder(userId, id);
        }
        
        public System.Threading.Tasks.Task RemoveFavoriteFolderAsync(System.Guid userId, System.Guid id) {
            return base.Channel.RemoveFavoriteFolderAsync(userId, id);
        }
        
        public void RemoveFavoriteFolderByWorkplace(System.Guid workplaceId, System.Guid id) {
            base.Channel.RemoveFavoriteFolderByWorkplace(workplaceId, id);
        }
        
        public System.Threading.Tasks.Task RemoveFavoriteFolderByWorkplaceAsync(System.Guid workplaceId, System.Guid id) {
            return base.Channel.RemoveFavoriteFolderByWorkplaceAsync(workplaceId, id);
        }
        
        public void RemoveEmployeeGroupFromFavoriteFolder(System.Guid employeeGroupID, System.Guid favoriteFolderID) {
            base.Channel.RemoveEmployeeGroupFromFavoriteFolder(employeeGroupID, favoriteFolderID);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeeGroupFromFavoriteFolderAsync(System.Guid employeeGroupID, System.Guid favoriteFolderID) {
            return base.Channel.RemoveEmployeeGroupFromFavoriteFolderAsync(employeeGroupID, favoriteFolderID);
        }
        
        public void SetEmployeeGroupToFavoriteFolder(System.Guid userId, System.Guid employeeGroupID, System.Guid favoriteFolderID, string name, string path) {
            base.Channel.SetEmployeeGroupToFavoriteFolder(userId, employeeGroupID, favoriteFolderID, name, path);
        }
        
        public System.Threading.Tasks.Task SetEmployeeGroupToFavoriteFolderAsync(System.Guid userId, System.Guid employeeGroupID, System.Guid favoriteFolderID, string name, string path) {
            return base.Channel.SetEmployeeGroupToFavoriteFolderAsync(userId, employeeGroupID, favoriteFolderID, name, path);
        }
        
        public void SetEmployeeGroupToFavoriteFolderByWorkplace(System.Guid workplaceId, System.Guid employeeGroupID, System.Guid favoriteFolderID, string name, string path) {
            base.Channel.SetEmployeeGroupToFavoriteFolderByWorkplace(workplaceId, employeeGroupID, favoriteFolderID, name, path);
        }
        
        public System.Threading.Tasks.Task SetEmployeeGroupToFavoriteFolderByWorkplaceAsync(System.Guid workplaceId, System.Guid employeeGroupID, System.Guid favoriteFolderID, string name, string path) {
            return base.Channel.SetEmployeeGroupToFavoriteFolderByWorkplaceAsync(workplaceId, employeeGroupID, favoriteFolderID, name, path);
        }
        
        public System.Guid AddTag(SyteLin.RusGuard.DAL.Entities.Entity.Tag.TagSaveData data) {
            return base.Channel.AddTag(data);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddTagAsync(SyteLin.RusGuard.DAL.Entities.Entity.Tag.TagSaveData data) {
            return base.Channel.AddTagAsync(data);
        }
        
        public void SaveTag(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Tag.TagSaveData data) {
            base.Channel.SaveTag(id, data);
        }
        
        public System.Threading.Tasks.Task SaveTagAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Tag.TagSaveData data) {
            return base.Channel.SaveTagAsync(id, data);
        }
        
        public void RemoveTag(System.Guid id) {
            base.Channel.RemoveTag(id);
        }
        
        public System.Threading.Tasks.Task RemoveTagAsync(System.Guid id) {
            return base.Channel.RemoveTagAsync(id);
        }
        
        public System.Guid AddFilterTag(SyteLin.RusGuard.DAL.Entities.Entity.Tag.FilterTagSaveData data) {
            return base.Channel.AddFilterTag(data);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddFilterTagAsync(SyteLin.RusGuard.DAL.Entities.Entity.Tag.FilterTagSaveData data) {
            return base.Channel.AddFilterTagAsync(data);
        }
        
        public void SaveFilterTag(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Tag.FilterTagSaveData data) {
            base.Channel.SaveFilterTag(id, data);
        }
        
        public System.Threading.Tasks.Task SaveFilterTagAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Tag.FilterTagSaveData data) {
            return base.Channel.SaveFilterTagAsync(id, data);
        }
        
        public void RemoveFilterTag(System.Guid id) {
            base.Channel.RemoveFilterTag(id);
        }
        
        public System.Threading.Tasks.Task RemoveFilterTagAsync(System.Guid id) {
            return base.Channel.RemoveFilterTagAsync(id);
        }
        
        public System.Guid AddUserPass(SyteLin.RusGuard.DAL.Entities.Entity.UserPass.UserPassSlimSaveData data) {
            return base.Channel.AddUserPass(data);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddUserPassAsync(SyteLin.RusGuard.DAL.Entities.Entity.UserPass.UserPassSlimSaveData data) {
            return base.Channel.AddUserPassAsync(data);
        }
        
        public void SaveUserPass(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.UserPass.UserPassSlimSaveData data) {
            base.Channel.SaveUserPass(id, data);
        }
        
        public System.Threading.Tasks.Task SaveUserPassAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.UserPass.UserPassSlimSaveData data) {
            return base.Channel.SaveUserPassAsync(id, data);
        }
        
        public void SaveUserPassFull(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.UserPass.UserPassFullSaveData data) {
            base.Channel.SaveUserPassFull(id, data);
        }
        
        public System.Threading.Tasks.Task SaveUserPassFullAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.UserPass.UserPassFullSaveData data) {
            return base.Channel.SaveUserPassFullAsync(id, data);
        }
        
        public void RemoveUserPass(System.Guid id) {
            base.Channel.RemoveUserPass(id);
        }
        
        public System.Threading.Tasks.Task RemoveUserPassAsync(System.Guid id) {
            return base.Channel.RemoveUserPassAsync(id);
        }
        
        public System.Guid SetUserPassEditor(System.Guid passID, SyteLin.RusGuard.DAL.Entities.Entity.UserPass.UserPassEditorData data) {
            return base.Channel.SetUserPassEditor(passID, data);
        }
        
        public System.Threading.Tasks.Task<System.Guid> SetUserPassEditorAsync(System.Guid passID, SyteLin.RusGuard.DAL.Entities.Entity.UserPass.UserPassEditorData data) {
            return base.Channel.SetUserPassEditorAsync(passID, data);
        }
        
        public void RemoveUserPassEditor(System.Guid id) {
            base.Channel.RemoveUserPassEditor(id);
        }
        
        public System.Threading.Tasks.Task RemoveUserPassEditorAsync(System.Guid id) {
            return base.Channel.RemoveUserPassEditorAsync(id);
        }
        
        public System.Guid AddReaction(SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSaveData data) {
            return base.Channel.AddReaction(data);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddReactionAsync(SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSaveData data) {
            return base.Channel.AddReactionAsync(data);
        }
        
        public void SaveReaction(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSaveData data) {
            base.Channel.SaveReaction(id, data);
        }
        
        public System.Threading.Tasks.Task SaveReactionAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSaveData data) {
            return base.Channel.SaveReactionAsync(id, data);
        }
        
        public void RemoveReaction(System.Guid id) {
            base.Channel.RemoveReaction(id);
        }
        
        public System.Threading.Tasks.Task RemoveReactionAsync(System.Guid id) {
            return base.Channel.RemoveReactionAsync(id);
        }
        
        public System.Guid AddReactionAction(System.Guid reactionId, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionActionType actionType, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionActionSaveData data) {
            return base.Channel.AddReactionAction(reactionId, actionType, data);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddReactionActionAsync(System.Guid reactionId, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionActionType actionType, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionActionSaveData data) {
            return base.Channel.AddReactionActionAsync(reactionId, actionType, data);
        }
        
        public void SaveReactionActionCommonData(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionActionSaveData data) {
            base.Channel.SaveReactionActionCommonData(id, data);
        }
        
        public System.Threading.Tasks.Task SaveReactionActionCommonDataAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionActionSaveData data) {
            return base.Channel.SaveReactionActionCommonDataAsync(id, data);
        }
        
        public void RemoveReactionActions(System.Guid[] actionIds) {
            base.Channel.RemoveReactionActions(actionIds);
        }
        
        public System.Threading.Tasks.Task RemoveReactionActionsAsync(System.Guid[] actionIds) {
            return base.Channel.RemoveReactionActionsAsync(actionIds);
        }
        
        public void AddEmployeesToReactionAction(System.Guid actionId, System.Guid[] employeeIds) {
            base.Channel.AddEmployeesToReactionAction(actionId, employeeIds);
        }
        
        public System.Threading.Tasks.Task AddEmployeesToReactionActionAsync(System.Guid actionId, System.Guid[] employeeIds) {
            return base.Channel.AddEmployeesToReactionActionAsync(actionId, employeeIds);
        }
        
        public void RemoveEmployeesFromReactionAction(System.Guid actionId, System.Guid[] employeeIds) {
            base.Channel.RemoveEmployeesFromReactionAction(actionId, employeeIds);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeesFromReactionActionAsync(System.Guid actionId, System.Guid[] employeeIds) {
            return base.Channel.RemoveEmployeesFromReactionActionAsync(actionId, employeeIds);
        }
        
        public void AddEmployeeGroupsToReactionAction(System.Guid actionId, System.Guid[] employeeGroupIds) {
            base.Channel.AddEmployeeGroupsToReactionAction(actionId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task AddEmployeeGroupsToReactionActionAsync(System.Guid actionId, System.Guid[] employeeGroupIds) {
            return base.Channel.AddEmployeeGroupsToReactionActionAsync(actionId, employeeGroupIds);
        }
        
        public void AddEmployeesToReactionActionByGroups(System.Guid actionId, System.Guid[] employeeGroupIds) {
            base.Channel.AddEmployeesToReactionActionByGroups(actionId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task AddEmployeesToReactionActionByGroupsAsync(System.Guid actionId, System.Guid[] employeeGroupIds) {
            return base.Channel.AddEmployeesToReactionActionByGroupsAsync(actionId, employeeGroupIds);
        }
        
        public void RemoveEmployeeGroupsFromReactionAction(System.Guid actionId, System.Guid[] employeeGroupIds) {
            base.Channel.RemoveEmployeeGroupsFromReactionAction(actionId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeeGroupsFromReactionActionAsync(System.Guid actionId, System.Guid[] employeeGroupIds) {
            return base.Channel.RemoveEmployeeGroupsFromReactionActionAsync(actionId, employeeGroupIds);
        }
        
        public void RemoveEmployeeFromReactionActionByGroups(System.Guid actionId, System.Guid[] employeeGroupIds) {
            base.Channel.RemoveEmployeeFromReactionActionByGroups(actionId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeeFromReactionActionByGroupsAsync(System.Guid actionId, System.Guid[] employeeGroupIds) {
            return base.Channel.RemoveEmployeeFromReactionActionByGroupsAsync(actionId, employeeGroupIds);
        }
        
        public void SaveReactionSendSMSAction(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSendSMSActionSaveData data) {
            base.Channel.SaveReactionSendSMSAction(id, data);
        }
        
        public System.Threading.Tasks.Task SaveReactionSendSMSActionAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSendSMSActionSaveData data) {
            return base.Channel.SaveReactionSendSMSActionAsync(id, data);
        }
        
        public void SaveReactionSendEmailAction(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSendEmailActionSaveData data) {
            base.Channel.SaveReactionSendEmailAction(id, data);
        }
        
        public System.Threading.Tasks.Task SaveReactionSendEmailActionAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSendEmailActionSaveData data) {
            return base.Channel.SaveReactionSendEmailActionAsync(id, data);
        }
        
        public void SaveReactionExecuteProgramAction(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionExecuteProgramActionSaveData data) {
            base.Channel.SaveReactionExecuteProgramAction(id, data);
        }
        
        public System.Threading.Tasks.Task SaveReactionExecuteProgramActionAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionExecuteProgramActionSaveData data) {
            return base.Channel.SaveReactionExecuteProgramActionAsync(id, data);
        }
        
        public void SaveReactionRecordVideoAction(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionRecordVideoActionSaveData data) {
            base.Channel.SaveReactionRecordVideoAction(id, data);
        }
        
        public System.Threading.Tasks.Task SaveReactionRecordVideoActionAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionRecordVideoActionSaveData data) {
            return base.Channel.SaveReactionRecordVideoActionAsync(id, data);
        }
        
        public System.Guid AddReport(SyteLin.RusGuard.DAL.Entities.Entity.Report.ReportSaveData data, System.Guid[] tagIDs) {
            return base.Channel.AddReport(data, tagIDs);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddReportAsync(SyteLin.RusGuard.DAL.Entities.Entity.Report.ReportSaveData data, System.Guid[] tagIDs) {
            return base.Channel.AddReportAsync(data, tagIDs);
        }
        
        public void SaveReport(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Report.ReportSaveData data, System.Guid[] tagIDs) {
            base.Channel.SaveReport(id, data, tagIDs);
        }
        
        public System.Threading.Tasks.Task SaveReportAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Report.ReportSaveData data, System.Guid[] tagIDs) {
            return base.Channel.SaveReportAsync(id, data, tagIDs);
        }
        
        public void RemoveReport(System.Guid id) {
            base.Channel.RemoveReport(id);
        }
        
        public System.Threading.Tasks.Task RemoveReportAsync(System.Guid id) {
            return base.Channel.RemoveReportAsync(id);
        }
        
        public void RemoveDriversFromReportParameters(System.Guid reportId, System.Guid[] driverIds) {
            base.Channel.RemoveDriversFromReportParameters(reportId, driverIds);
        }
        
        public System.Threading.Tasks.Task RemoveDriversFromReportParametersAsync(System.Guid reportId, System.Guid[] driverIds) {
            return base.Channel.RemoveDriversFromReportParametersAsync(reportId, driverIds);
        }
        
        public void AddDriversToReportParameters(System.Guid reportId, System.Guid[] driverIds) {
            base.Channel.AddDriversToReportParameters(reportId, driverIds);
        }
        
        public System.Threading.Tasks.Task AddDriversToReportParametersAsync(System.Guid reportId, System.Guid[] driverIds) {
            return base.Channel.AddDriversToReportParametersAsync(reportId, driverIds);
        }
        
        public void RemoveLogMessageSubtypesFromReportParameters(System.Guid reportId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            base.Channel.RemoveLogMessageSubtypesFromReportParameters(reportId, subtypes);
        }
        
        public System.Threading.Tasks.Task RemoveLogMessageSubtypesFromReportParametersAsync(System.Guid reportId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            return base.Channel.RemoveLogMessageSubtypesFromReportParametersAsync(reportId, subtypes);
        }
        
        public void AddLogMessageSubtypesToReportParameters(System.Guid reportId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            base.Channel.AddLogMessageSubtypesToReportParameters(reportId, subtypes);
        }
        
        public System.Threading.Tasks.Task AddLogMessageSubtypesToReportParametersAsync(System.Guid reportId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            return base.Channel.AddLogMessageSubtypesToReportParametersAsync(reportId, subtypes);
        }
        
        public void AddEmployeeGroupsToReportParameters(System.Guid reportId, System.Guid[] employeeGroupIds) {
            base.Channel.AddEmployeeGroupsToReportParameters(reportId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task AddEmployeeGroupsToReportParametersAsync(System.Guid reportId, System.Guid[] employeeGroupIds) {
            return base.Channel.AddEmployeeGroupsToReportParametersAsync(reportId, employeeGroupIds);
        }
        
        public void AddEmployeesToReportParametersByGroups(System.Guid reportId, System.Guid[] employeeGroupIds) {
            base.Channel.AddEmployeesToReportParametersByGroups(reportId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task AddEmployeesToReportParametersByGroupsAsync(System.Guid reportId, System.Guid[] employeeGroupIds) {
            return base.Channel.AddEmployeesToReportParametersByGroupsAsync(reportId, employeeGroupIds);
        }
        
        public void AddEmployeesToReportParametersByTabNumbers(System.Guid reportId, System.Guid emplGroupId, int[] employeeTabNumersIds) {
            base.Channel.AddEmployeesToReportParametersByTabNumbers(reportId, emplGroupId, employeeTabNumersIds);
        }
        
        public System.Threading.Tasks.Task AddEmployeesToReportParametersByTabNumbersAsync(System.Guid reportId, System.Guid emplGroupId, int[] employeeTabNumersIds) {
            return base.Channel.AddEmployeesToReportParametersByTabNumbersAsync(reportId, emplGroupId, employeeTabNumersIds);
        }
        
        public void RemoveEmployeeGroupsFromReportParameters(System.Guid reportId, System.Guid[] employeeGroupIds) {
            base.Channel.RemoveEmployeeGroupsFromReportParameters(reportId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeeGroupsFromReportParametersAsync(System.Guid reportId, System.Guid[] employeeGroupIds) {
            return base.Channel.RemoveEmployeeGroupsFromReportParametersAsync(reportId, employeeGroupIds);
        }
        
        public void RemoveEmployeeFromReportParametersByGroups(System.Guid reportId, System.Guid[] employeeGroupIds) {
            base.Channel.RemoveEmployeeFromReportParametersByGroups(reportId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeeFromReportParametersByGroupsAsync(System.Guid reportId, System.Guid[] employeeGroupIds) {
            return base.Channel.RemoveEmployeeFromReportParametersByGroupsAsync(reportId, employeeGroupIds);
        }
        
        public void AddEmployeesToReportParameters(System.Guid reportId, System.Guid[] employeeIds) {
            base.Channel.AddEmployeesToReportParameters(reportId, employeeIds);
        }
        
        public System.Threading.Tasks.Task AddEmployeesToReportParametersAsync(System.Guid reportId, System.Guid[] employeeIds) {
            return base.Channel.AddEmployeesToReportParametersAsync(reportId, employeeIds);
        }
        
        public void RemoveEmployeesFromReportParameters(System.Guid reportId, System.Guid[] employeeIds) {
            base.Channel.RemoveEmployeesFromReportParameters(reportId, employeeIds);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeesFromReportParametersAsync(System.Guid reportId, System.Guid[] employeeIds) {
            return base.Channel.RemoveEmployeesFromReportParametersAsync(reportId, employeeIds);
        }
        
        public void AddWorkZonesToReportParameters(System.Guid reportId, System.Guid[] workZoneIds) {
            base.Channel.AddWorkZonesToReportParameters(reportId, workZoneIds);
        }
        
        public System.Threading.Tasks.Task AddWorkZonesToReportParametersAsync(System.Guid reportId, System.Guid[] workZoneIds) {
            return base.Channel.AddWorkZonesToReportParametersAsync(reportId, workZoneIds);
        }
        
        public void RemoveWorkZonesFromReportParameters(System.Guid reportId, System.Guid[] vehicleIds) {
            base.Channel.RemoveWorkZonesFromReportParameters(reportId, vehicleIds);
        }
        
        public System.Threading.Tasks.Task RemoveWorkZonesFromReportParametersAsync(System.Guid reportId, System.Guid[] vehicleIds) {
            return base.Channel.RemoveWorkZonesFromReportParametersAsync(reportId, vehicleIds);
        }
        
        public void AddVehicleTypesToReportParameters(System.Guid reportId, System.Guid[] vehicleIds) {
            base.Channel.AddVehicleTypesToReportParameters(reportId, vehicleIds);
        }
        
        public System.Threading.Tasks.Task AddVehicleTypesToReportParametersAsync(System.Guid reportId, System.Guid[] vehicleIds) {
            return base.Channel.AddVehicleTypesToReportParametersAsync(reportId, vehicleIds);
        }
        
        public void RemoveVehicleTypesFromReportParameters(System.Guid reportId, System.Guid[] vehicleIds) {
            base.Channel.RemoveVehicleTypesFromReportParameters(reportId, vehicleIds);
        }
        
        public System.Threading.Tasks.Task RemoveVehicleTypesFromReportParametersAsync(System.Guid reportId, System.Guid[] vehicleIds) {
            return base.Channel.RemoveVehicleTypesFromReportParametersAsync(reportId, vehicleIds);
        }
        
        public System.Guid AddReactionEvent(System.Guid reactionId, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventType eventType, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventSaveData data) {
            return base.Channel.AddReactionEvent(reactionId, eventType, data);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddReactionEventAsync(System.Guid reactionId, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventType eventType, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventSaveData data) {
            return base.Channel.AddReactionEventAsync(reactionId, eventType, data);
        }
        
        public void SaveReactionEventCommonData(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventSaveData data) {
            base.Channel.SaveReactionEventCommonData(id, data);
        }
        
        public System.Threading.Tasks.Task SaveReactionEventCommonDataAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventSaveData data) {
            return base.Channel.SaveReactionEventCommonDataAsync(id, data);
        }
        
        public void RemoveReactionEvents(System.Guid[] eventIds) {
            base.Channel.RemoveReactionEvents(eventIds);
        }
        
        public System.Threading.Tasks.Task RemoveReactionEventsAsync(System.Guid[] eventIds) {
            return base.Channel.RemoveReactionEventsAsync(eventIds);
        }
        
        public void AddEmployeesToReactionEvent(System.Guid eventId, System.Guid[] employeeIds) {
            base.Channel.AddEmployeesToReactionEvent(eventId, employeeIds);
        }
        
        public System.Threading.Tasks.Task AddEmployeesToReactionEventAsync(System.Guid eventId, System.Guid[] employeeIds) {
            return base.Channel.AddEmployeesToReactionEventAsync(eventId, employeeIds);
        }
        
        public void RemoveEmployeesFromReactionEvent(System.Guid eventId, System.Guid[] employeeIds) {
            base.Channel.RemoveEmployeesFromReactionEvent(eventId, employeeIds);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeesFromReactionEventAsync(System.Guid eventId, System.Guid[] employeeIds) {
            return base.Channel.RemoveEmployeesFromReactionEventAsync(eventId, employeeIds);
        }
        
        public void AddEmployeeGroupsToReactionEvent(System.Guid eventId, System.Guid[] employeeGroupIds) {
            base.Channel.AddEmployeeGroupsToReactionEvent(eventId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task AddEmployeeGroupsToReactionEventAsync(System.Guid eventId, System.Guid[] employeeGroupIds) {
            return base.Channel.AddEmployeeGroupsToReactionEventAsync(eventId, employeeGroupIds);
        }
        
        public void AddEmployeesToReactionEventByGroups(System.Guid eventId, System.Guid[] employeeGroupIds) {
            base.Channel.AddEmployeesToReactionEventByGroups(eventId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task AddEmployeesToReactionEventByGroupsAsync(System.Guid eventId, System.Guid[] employeeGroupIds) {
            return base.Channel.AddEmployeesToReactionEventByGroupsAsync(eventId, employeeGroupIds);
        }
        
        public void RemoveEmployeeGroupsFromReactionEvent(System.Guid eventId, System.Guid[] employeeGroupIds) {
            base.Channel.RemoveEmployeeGroupsFromReactionEvent(eventId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeeGroupsFromReactionEventAsync(System.Guid eventId, System.Guid[] employeeGroupIds) {
            return base.Channel.RemoveEmployeeGroupsFromReactionEventAsync(eventId, employeeGroupIds);
        }
        
        public void RemoveEmployeeFromReactionEventByGroups(System.Guid eventId, System.Guid[] employeeGroupIds) {
            base.Channel.RemoveEmployeeFromReactionEventByGroups(eventId, employeeGroupIds);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeeFromReactionEventByGroupsAsync(System.Guid eventId, System.Guid[] employeeGroupIds) {
            return base.Channel.RemoveEmployeeFromReactionEventByGroupsAsync(eventId, employeeGroupIds);
        }
        
        public void AddDriversToReactionEvent(System.Guid eventId, System.Guid[] driverIds) {
            base.Channel.AddDriversToReactionEvent(eventId, driverIds);
        }
        
        public System.Threading.Tasks.Task AddDriversToReactionEventAsync(System.Guid eventId, System.Guid[] driverIds) {
            return base.Channel.AddDriversToReactionEventAsync(eventId, driverIds);
        }
        
        public void RemoveDriversFromReactionEvent(System.Guid eventId, System.Guid[] driverIds) {
            base.Channel.RemoveDriversFromReactionEvent(eventId, driverIds);
        }
        
        public System.Threading.Tasks.Task RemoveDriversFromReactionEventAsync(System.Guid eventId, System.Guid[] driverIds) {
            return base.Channel.RemoveDriversFromReactionEventAsync(eventId, driverIds);
        }
        
        public void AddLogMessageSubtypesToReactionEvent(System.Guid eventId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            base.Channel.AddLogMessageSubtypesToReactionEvent(eventId, subtypes);
        }
        
        public System.Threading.Tasks.Task AddLogMessageSubtypesToReactionEventAsync(System.Guid eventId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            return base.Channel.AddLogMessageSubtypesToReactionEventAsync(eventId, subtypes);
        }
        
        public void RemoveLogMessageSubtypesFromReactionEvent(System.Guid eventId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            base.Channel.RemoveLogMessageSubtypesFromReactionEvent(eventId, subtypes);
        }
        
        public System.Threading.Tasks.Task RemoveLogMessageSubtypesFromReactionEventAsync(System.Guid eventId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            return base.Channel.RemoveLogMessageSubtypesFromReactionEventAsync(eventId, subtypes);
        }
        
        public void AddSwitchedOffLogMessageSubtypesToWorkplace(System.Guid workplaceId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            base.Channel.AddSwitchedOffLogMessageSubtypesToWorkplace(workplaceId, subtypes);
        }
        
        public System.Threading.Tasks.Task AddSwitchedOffLogMessageSubtypesToWorkplaceAsync(System.Guid workplaceId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            return base.Channel.AddSwitchedOffLogMessageSubtypesToWorkplaceAsync(workplaceId, subtypes);
        }
        
        public void RemoveSwitchedOffLogMessageSubtypesFromWorkplace(System.Guid workplaceId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            base.Channel.RemoveSwitchedOffLogMessageSubtypesFromWorkplace(workplaceId, subtypes);
        }
        
        public System.Threading.Tasks.Task RemoveSwitchedOffLogMessageSubtypesFromWorkplaceAsync(System.Guid workplaceId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
            return base.Channel.RemoveSwitchedOffLogMessageSubtypesFromWorkplaceAsync(workplaceId, subtypes);
        }
        
        public void SetRemoteTerminalSettingsByWorkplaceModuleId(System.Guid moduleId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.RemoteTerminal.RemoteTerminalSaveData saveData) {
            base.Channel.SetRemoteTerminalSettingsByWorkplaceModuleId(moduleId, saveData);
        }
        
        public System.Threading.Tasks.Task SetRemoteTerminalSettingsByWorkplaceModuleIdAsync(System.Guid moduleId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.RemoteTerminal.RemoteTerminalSaveData saveData) {
            return base.Channel.SetRemoteTerminalSettingsByWorkplaceModuleIdAsync(moduleId, saveData);
        }
        
        public void AddSwitchedOffLogDriversToWorkplace(System.Guid workplaceId, System.Guid[] driverIds) {
            base.Channel.AddSwitchedOffLogDriversToWorkplace(workplaceId, driverIds);
        }
        
        public System.Threading.Tasks.Task AddSwitchedOffLogDriversToWorkplaceAsync(System.Guid workplaceId, System.Guid[] driverIds) {
            return base.Channel.AddSwitchedOffLogDriversToWorkplaceAsync(workplaceId, driverIds);
        }
        
        public void RemoveSwitchedOffLogDriversFromWorkplace(System.Guid workplaceId, System.Guid[] driverIds) {
            base.Channel.RemoveSwitchedOffLogDriversFromWorkplace(workplaceId, driverIds);
        }
        
        public System.Threading.Tasks.Task RemoveSwitchedOffLogDriversFromWorkplaceAsync(System.Guid workplaceId, System.Guid[] driverIds) {
            return base.Channel.RemoveSwitchedOffLogDriversFromWorkplaceAsync(workplaceId, driverIds);
        }
        
        public void SaveReactionEventsFromDevices(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventsFromDevicesSaveData data) {
            base.Channel.SaveReactionEventsFromDevices(id, data);
        }
        
        public System.Threading.Tasks.Task SaveReactionEventsFromDevicesAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventsFromDevicesSaveData data) {
            return base.Channel.SaveReactionEventsFromDevicesAsync(id, data);
        }
        
        public ViolationPlanItem[] GetViolationPlan(System.Nullable<System.Guid> group) {
            return base.Channel.GetViolationPlan(group);
        }
        
        public System.Threading.Tasks.Task<ViolationPlanItem[]> GetViolationPlanAsync(System.Nullable<System.Guid> group) {
            return base.Channel.GetViolationPlanAsync(group);
        }
        
        public bool SetViolationPlan(System.Nullable<System.Guid> group, ViolationPlanItem[] plan) {
            return base.Channel.SetViolationPlan(group, plan);
        }
        
        public System.Threading.Tasks.Task<bool> SetViolationPlanAsync(System.Nullable<System.Guid> group, ViolationPlanItem[] plan) {
            return base.Channel.SetViolationPlanAsync(group, plan);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.Branch.BranchInfo AddBranch(string name, string description) {
            return base.Channel.AddBranch(name, description);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.Branch.BranchInfo> AddBranchAsync(string name, string description) {
            return base.Channel.AddBranchAsync(name, description);
        }
        
        public void SaveBranch(System.Guid id, string name, string description) {
            base.Channel.SaveBranch(id, name, description);
        }
        
        public System.Threading.Tasks.Task SaveBranchAsync(System.Guid id, string name, string description) {
            return base.Channel.SaveBranchAsync(id, name, description);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.DriverFigureInfo AddDriverFigureToMap(System.Guid mapId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.DriverFigureSaveData data) {
            return base.Channel.AddDriverFigureToMap(mapId, data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.DriverFigureInfo> AddDriverFigureToMapAsync(System.Guid mapId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.DriverFigureSaveData data) {
            return base.Channel.AddDriverFigureToMapAsync(mapId, data);
        }
        
        public void UpdateDriverFigureOnTheMap(System.Guid driverFigureId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.DriverFigureSaveData data) {
            base.Channel.UpdateDriverFigureOnTheMap(driverFigureId, data);
        }
        
        public System.Threading.Tasks.Task UpdateDriverFigureOnTheMapAsync(System.Guid driverFigureId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.DriverFigureSaveData data) {
            return base.Channel.UpdateDriverFigureOnTheMapAsync(driverFigureId, data);
        }
        
        public void RemoveDriverFigureFromMap(System.Guid driverFigureId) {
            base.Channel.RemoveDriverFigureFromMap(driverFigureId);
        }
        
        public System.Threading.Tasks.Task RemoveDriverFigureFromMapAsync(System.Guid driverFigureId) {
            return base.Channel.RemoveDriverFigureFromMapAsync(driverFigureId);
        }
        
        public void SetAcsConfiguratorSettingsByWorkplaceModule(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.AcsConfiguratorSaveData data) {
            base.Channel.SetAcsConfiguratorSettingsByWorkplaceModule(id, data);
        }
        
        public System.Threading.Tasks.Task SetAcsConfiguratorSettingsByWorkplaceModuleAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.AcsConfiguratorSaveData data) {
            return base.Channel.SetAcsConfiguratorSettingsByWorkplaceModuleAsync(id, data);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ReportingServicesData GetReportingServicesUrl() {
            return base.Channel.GetReportingServicesUrl();
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ReportingServicesData> GetReportingServicesUrlAsync() {
            return base.Channel.GetReportingServicesUrlAsync();
        }
        
        public void SetIncidentTypeToReportParameters(System.Guid reportId, System.Guid[] incidentTypeIds, bool isImportant) {
            base.Channel.SetIncidentTypeToReportParameters(reportId, incidentTypeIds, isImportant);
        }
        
        public System.Threading.Tasks.Task SetIncidentTypeToReportParametersAsync(System.Guid reportId, System.Guid[] incidentTypeIds, bool isImportant) {
            return base.Channel.SetIncidentTypeToReportParametersAsync(reportId, incidentTypeIds, isImportant);
        }
        
        public void SetBranchToReportParameters(System.Guid reportId, System.Guid[] branchesIds) {
            base.Channel.SetBranchToReportParameters(reportId, branchesIds);
        }
        
        public System.Threading.Tasks.Task SetBranchToReportParametersAsync(System.Guid reportId, System.Guid[] branchesIds) {
            return base.Channel.SetBranchToReportParametersAsync(reportId, branchesIds);
        }
        
        public byte[] GetIncidentArchiveReport(System.DateTime begin, System.DateTime end) {
            return base.Channel.GetIncidentArchiveReport(begin, end);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetIncidentArchiveReportAsync(System.DateTime begin, System.DateTime end) {
            return base.Channel.GetIncidentArchiveReportAsync(begin, end);
        }
        
        public byte[] GetIncidentStatisticReport(SyteLin.RusGuard.DAL.Entities.Entity.Report.Incidents.IncidentStatisticData incidentStatisticData, SyteLin.RusGuard.DAL.Entities.Entity.Report.Incidents.Extension extension) {
            return base.Channel.GetIncidentStatisticReport(incidentStatisticData, extension);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetIncidentStatisticReportAsync(SyteLin.RusGuard.DAL.Entities.Entity.Report.Incidents.IncidentStatisticData incidentStatisticData, SyteLin.RusGuard.DAL.Entities.Entity.Report.Incidents.Extension extension) {
            return base.Channel.GetIncidentStatisticReportAsync(incidentStatisticData, extension);
        }
        
        public byte[] GetIncidentStatisticReportByWeek(SyteLin.RusGuard.DAL.Entities.Entity.Report.Incidents.IncidentStatisticData incidentStatisticData, SyteLin.RusGuard.DAL.Entities.Entity.Report.Incidents.Extension extension) {
            return base.Channel.GetIncidentStatisticReportByWeek(incidentStatisticData, extension);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetIncidentStatisticReportByWeekAsync(SyteLin.RusGuard.DAL.Entities.Entity.Report.Incidents.IncidentStatisticData incidentStatisticData, SyteLin.RusGuard.DAL.Entities.Entity.Report.Incidents.Extension extension) {
            return base.Channel.GetIncidentStatisticReportByWeekAsync(incidentStatisticData, extension);
        }
        
        public void AddWorkSchedulesToEmployee(System.Guid employeeID, System.Guid[] workScheduleIDs, bool partOfCreateOperation) {
            base.Channel.AddWorkSchedulesToEmployee(employeeID, workScheduleIDs, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task AddWorkSchedulesToEmployeeAsync(System.Guid employeeID, System.Guid[] workScheduleIDs, bool partOfCreateOperation) {
            return base.Channel.AddWorkSchedulesToEmployeeAsync(employeeID, workScheduleIDs, partOfCreateOperation);
        }
        
        public void AddWorkSchedulesToEmployeeGroup(System.Guid employeeGroupID, System.Guid[] workScheduleIDs) {
            base.Channel.AddWorkSchedulesToEmployeeGroup(employeeGroupID, workScheduleIDs);
        }
        
        public System.Threading.Tasks.Task AddWorkSchedulesToEmployeeGroupAsync(System.Guid employeeGroupID, System.Guid[] workScheduleIDs) {
            return base.Channel.AddWorkSchedulesToEmployeeGroupAsync(employeeGroupID, workScheduleIDs);
        }
        
        public void RemoveWorkSchedulesFromEmployee(System.Guid employeeID, System.Guid[] workScheduleIDs) {
            base.Channel.RemoveWorkSchedulesFromEmployee(employeeID, workScheduleIDs);
        }
        
        public System.Threading.Tasks.Task RemoveWorkSchedulesFromEmployeeAsync(System.Guid employeeID, System.Guid[] workScheduleIDs) {
            return base.Channel.RemoveWorkSchedulesFromEmployeeAsync(employeeID, workScheduleIDs);
        }
        
        public void RemoveWorkSchedulesFromEmployeeGroup(System.Guid employeeGroupID, System.Guid[] workScheduleIDs) {
            base.Channel.RemoveWorkSchedulesFromEmployeeGroup(employeeGroupID, workScheduleIDs);
        }
        
        public System.Threading.Tasks.Task RemoveWorkSchedulesFromEmployeeGroupAsync(System.Guid employeeGroupID, System.Guid[] workScheduleIDs) {
            return base.Channel.RemoveWorkSchedulesFromEmployeeGroupAsync(employeeGroupID, workScheduleIDs);
        }
        
        public void SetUseEmployeeParentWorkSchedule(System.Guid employeeID, bool isUseParentWorkSchedule, bool partOfCreateOperation) {
            base.Channel.SetUseEmployeeParentWorkSchedule(employeeID, isUseParentWorkSchedule, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SetUseEmployeeParentWorkScheduleAsync(System.Guid employeeID, bool isUseParentWorkSchedule, bool partOfCreateOperation) {
            return base.Channel.SetUseEmployeeParentWorkScheduleAsync(employeeID, isUseParentWorkSchedule, partOfCreateOperation);
        }
        
        public void SetUseEmployeeGroupParentWorkSchedule(System.Guid employeeGroupID, bool isUseParentWorkSchedule, bool partOfCreateOperation) {
            base.Channel.SetUseEmployeeGroupParentWorkSchedule(employeeGroupID, isUseParentWorkSchedule, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SetUseEmployeeGroupParentWorkScheduleAsync(System.Guid employeeGroupID, bool isUseParentWorkSchedule, bool partOfCreateOperation) {
            return base.Channel.SetUseEmployeeGroupParentWorkScheduleAsync(employeeGroupID, isUseParentWorkSchedule, partOfCreateOperation);
        }
        
        public void AddWorkZonesToEmployee(System.Guid employeeID, System.Guid[] workZoneIDs, bool partOfCreateOperation) {
            base.Channel.AddWorkZonesToEmployee(employeeID, workZoneIDs, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task AddWorkZonesToEmployeeAsync(System.Guid employeeID, System.Guid[] workZoneIDs, bool partOfCreateOperation) {
            return base.Channel.AddWorkZonesToEmployeeAsync(employeeID, workZoneIDs, partOfCreateOperation);
        }
        
        public void AddWorkZonesToEmployeeGroup(System.Guid employeeGroupID, System.Guid[] workZoneIDs) {
            base.Channel.AddWorkZonesToEmployeeGroup(employeeGroupID, workZoneIDs);
        }
        
        public System.Threading.Tasks.Task AddWorkZonesToEmployeeGroupAsync(System.Guid employeeGroupID, System.Guid[] workZoneIDs) {
            return base.Channel.AddWorkZonesToEmployeeGroupAsync(employeeGroupID, workZoneIDs);
        }
        
        public void RemoveWorkZoneFromEmployee(System.Guid employeeID, System.Guid[] workZoneIDs) {
            base.Channel.RemoveWorkZoneFromEmployee(employeeID, workZoneIDs);
        }
        
        public System.Threading.Tasks.Task RemoveWorkZoneFromEmployeeAsync(System.Guid employeeID, System.Guid[] workZoneIDs) {
            return base.Channel.RemoveWorkZoneFromEmployeeAsync(employeeID, workZoneIDs);
        }
        
        public void RemoveWorkZoneFromEmployeeGroup(System.Guid employeeGroupID, System.Guid[] workZoneIDs) {
            base.Channel.RemoveWorkZoneFromEmployeeGroup(employeeGroupID, workZoneIDs);
        }
        
        public System.Threading.Tasks.Task RemoveWorkZoneFromEmployeeGroupAsync(System.Guid employeeGroupID, System.Guid[] workZoneIDs) {
            return base.Channel.RemoveWorkZoneFromEmployeeGroupAsync(employeeGroupID, workZoneIDs);
        }
        
        public void SetUseEmployeeParentWorkZone(System.Guid employeeID, bool isUseParentWorkZone, bool partOfCreateOperation) {
            base.Channel.SetUseEmployeeParentWorkZone(employeeID, isUseParentWorkZone, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SetUseEmployeeParentWorkZoneAsync(System.Guid employeeID, bool isUseParentWorkZone, bool partOfCreateOperation) {
            return base.Channel.SetUseEmployeeParentWorkZoneAsync(employeeID, isUseParentWorkZone, partOfCreateOperation);
        }
        
        public void SetUseEmployeeGroupParentWorkZone(System.Guid employeeGroupID, bool isUseParentWorkZone, bool partOfCreateOperation) {
            base.Channel.SetUseEmployeeGroupParentWorkZone(employeeGroupID, isUseParentWorkZone, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SetUseEmployeeGroupParentWorkZoneAsync(System.Guid employeeGroupID, bool isUseParentWorkZone, bool partOfCreateOperation) {
            return base.Channel.SetUseEmployeeGroupParentWorkZoneAsync(employeeGroupID, isUseParentWorkZone, partOfCreateOperation);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.DayTypeSlimInfo AddDayType(SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.DayTypeSaveData data) {
            return base.Channel.AddDayType(data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.DayTypeSlimInfo> AddDayTypeAsync(SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.DayTypeSaveData data) {
            return base.Channel.AddDayTypeAsync(data);
        }
        
        public void SaveWorkTimtable(System.Guid workScheduleID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data) {
            base.Channel.SaveWorkTimtable(workScheduleID, data);
        }
        
        public System.Threading.Tasks.Task SaveWorkTimtableAsync(System.Guid workScheduleID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data) {
            return base.Channel.SaveWorkTimtableAsync(workScheduleID, data);
        }
        
        public void SaveEmployeeTimtable(System.Guid employeeID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data, bool partOfCreateOperation) {
            base.Channel.SaveEmployeeTimtable(employeeID, data, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SaveEmployeeTimtableAsync(System.Guid employeeID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data, bool partOfCreateOperation) {
            return base.Channel.SaveEmployeeTimtableAsync(employeeID, data, partOfCreateOperation);
        }
        
        public void SaveDayType(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.DayTypeSaveData data) {
            base.Channel.SaveDayType(id, data);
        }
        
        public System.Threading.Tasks.Task SaveDayTypeAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.DayTypeSaveData data) {
            return base.Channel.SaveDayTypeAsync(id, data);
        }
        
        public void RemoveDayTypes(System.Guid[] ids) {
            base.Channel.RemoveDayTypes(ids);
        }
        
        public System.Threading.Tasks.Task RemoveDayTypesAsync(System.Guid[] ids) {
            return base.Channel.RemoveDayTypesAsync(ids);
        }
        
        public void DeleteWorkTimetable(System.Guid workScheduleId, System.DateTime beginDateTime) {
            base.Channel.DeleteWorkTimetable(workScheduleId, beginDateTime);
        }
        
        public System.Threading.Tasks.Task DeleteWorkTimetableAsync(System.Guid workScheduleId, System.DateTime beginDateTime) {
            return base.Channel.DeleteWorkTimetableAsync(workScheduleId, beginDateTime);
        }
        
        public void DeleteEmployeeTimetable(System.Guid employeeId, System.DateTime[] dates, bool partOfCreateOperation) {
            base.Channel.DeleteEmployeeTimetable(employeeId, dates, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task DeleteEmployeeTimetableAsync(System.Guid employeeId, System.DateTime[] dates, bool partOfCreateOperation) {
            return base.Channel.DeleteEmployeeTimetableAsync(employeeId, dates, partOfCreateOperation);
        }
        
        public void UpdateWorkTimeTable(System.Guid workScheduleID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data, System.DateTime beginDate, System.DateTime endDate) {
            base.Channel.UpdateWorkTimeTable(workScheduleID, data, beginDate, endDate);
        }
        
        public System.Threading.Tasks.Task UpdateWorkTimeTableAsync(System.Guid workScheduleID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data, System.DateTime beginDate, System.DateTime endDate) {
            return base.Channel.UpdateWorkTimeTableAsync(workScheduleID, data, beginDate, endDate);
        }
        
        public void UpdateEmployeeTimeTable(System.Guid employeeID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data, System.DateTime beginDate, System.DateTime endDate) {
            base.Channel.UpdateEmployeeTimeTable(employeeID, data, beginDate, endDate);
        }
        
        public System.Threading.Tasks.Task UpdateEmployeeTimeTableAsync(System.Guid employeeID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data, System.DateTime beginDate, System.DateTime endDate) {
            return base.Channel.UpdateEmployeeTimeTableAsync(employeeID, data, beginDate, endDate);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkScheduleSlimInfo AddWorkSchedule(SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkScheduleSlimSaveData data) {
            return base.Channel.AddWorkSchedule(data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkScheduleSlimInfo> AddWorkScheduleAsync(SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkScheduleSlimSaveData data) {
            return base.Channel.AddWorkScheduleAsync(data);
        }
        
        public void SaveWorkSchedule(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkScheduleSlimSaveData data) {
            base.Channel.SaveWorkSchedule(id, data);
        }
        
        public System.Threading.Tasks.Task SaveWorkScheduleAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkScheduleSlimSaveData data) {
            return base.Channel.SaveWorkScheduleAsync(id, data);
        }
        
        public void RemoveWorkSchedules(System.Guid[] ids) {
            base.Channel.RemoveWorkSchedules(ids);
        }
        
        public System.Threading.Tasks.Task RemoveWorkSchedulesAsync(System.Guid[] ids) {
            return base.Channel.RemoveWorkSchedulesAsync(ids);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZoneSlimInfo AddWorkZone(SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZoneSlimSaveData data) {
            return base.Channel.AddWorkZone(data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZoneSlimInfo> AddWorkZoneAsync(SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZoneSlimSaveData data) {
            return base.Channel.AddWorkZoneAsync(data);
        }
        
        public void RemoveWorkZones(System.Guid[] ids) {
            base.Channel.RemoveWorkZones(ids);
        }
        
        public System.Threading.Tasks.Task RemoveWorkZonesAsync(System.Guid[] ids) {
            return base.Channel.RemoveWorkZonesAsync(ids);
        }
        
        public void SaveWorkZone(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZoneSlimSaveData data) {
            base.Channel.SaveWorkZone(id, data);
        }
        
        public System.Threading.Tasks.Task SaveWorkZoneAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZoneSlimSaveData data) {
            return base.Channel.SaveWorkZoneAsync(id, data);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZonesAccessPointSlimInfo AddWorkZonesAccessPoint(System.Guid workZoneId, System.Guid acsAccessPointDriverId, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZonesAccessPointSaveData data) {
            return base.Channel.AddWorkZonesAccessPoint(workZoneId, acsAccessPointDriverId, data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZonesAccessPointSlimInfo> AddWorkZonesAccessPointAsync(System.Guid workZoneId, System.Guid acsAccessPointDriverId, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZonesAccessPointSaveData data) {
            return base.Channel.AddWorkZonesAccessPointAsync(workZoneId, acsAccessPointDriverId, data);
        }
        
        public void SaveWorkZonesAccessPoint(System.Guid accessPointId, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZonesAccessPointSaveData data) {
            base.Channel.SaveWorkZonesAccessPoint(accessPointId, data);
        }
        
        public System.Threading.Tasks.Task SaveWorkZonesAccessPointAsync(System.Guid accessPointId, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZonesAccessPointSaveData data) {
            return base.Channel.SaveWorkZonesAccessPointAsync(accessPointId, data);
        }
        
        public void RemoveWorkZonesAccessPoint(System.Guid id) {
            base.Channel.RemoveWorkZonesAccessPoint(id);
        }
        
        public System.Threading.Tasks.Task RemoveWorkZonesAccessPointAsync(System.Guid id) {
            return base.Channel.RemoveWorkZonesAccessPointAsync(id);
        }
        
        public void SyncFindFace(System.Guid driverId) {
            base.Channel.SyncFindFace(driverId);
        }
        
        public System.Threading.Tasks.Task SyncFindFaceAsync(System.Guid driverId) {
            return base.Channel.SyncFindFaceAsync(driverId);
        }
        
        public void ClearPhotoState(SyteLin.RusGuard.DAL.Entities.Entity.StorageState.RecognitionMarker marker, string contextId) {
            base.Channel.ClearPhotoState(marker, contextId);
        }
        
        public System.Threading.Tasks.Task ClearPhotoStateAsync(SyteLin.RusGuard.DAL.Entities.Entity.StorageState.RecognitionMarker marker, string contextId) {
            return base.Channel.ClearPhotoStateAsync(marker, contextId);
        }
        
        public void SyncFaceX(string address, int port) {
            base.Channel.SyncFaceX(address, port);
        }
        
        public System.Threading.Tasks.Task SyncFaceXAsync(string address, int port) {
            return base.Channel.SyncFaceXAsync(address, port);
        }
        
        public void ClearFaceX(string address, int port) {
            base.Channel.ClearFaceX(address, port);
        }
        
        public System.Threading.Tasks.Task ClearFaceXAsync(string address, int port) {
            return base.Channel.ClearFaceXAsync(address, port);
        }
        
        public void RemoveMELREMEX_IIDKs(System.Guid[] ids) {
            base.Channel.RemoveMELREMEX_IIDKs(ids);
        }
        
        public System.Threading.Tasks.Task RemoveMELREMEX_IIDKsAsync(System.Guid[] ids) {
            return base.Channel.RemoveMELREMEX_IIDKsAsync(ids);
        }
        
        public void RemoveMELREMEX_Recognition(System.Guid[] ids) {
            base.Channel.RemoveMELREMEX_Recognition(ids);
        }
        
        public System.Threading.Tasks.Task RemoveMELREMEX_RecognitionAsync(System.Guid[] ids) {
            return base.Channel.RemoveMELREMEX_RecognitionAsync(ids);
        }
        
        public void RemoveMELREMEX_Drivers(int[] ids) {
            base.Channel.RemoveMELREMEX_Drivers(ids);
        }
        
        public System.Threading.Tasks.Task RemoveMELREMEX_DriversAsync(int[] ids) {
            return base.Channel.RemoveMELREMEX_DriversAsync(ids);
        }
        
        public void Save_MELREMEX_IIDK(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_IIDK_SaveData data) {
            base.Channel.Save_MELREMEX_IIDK(id, data);
        }
        
        public System.Threading.Tasks.Task Save_MELREMEX_IIDKAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_IIDK_SaveData data) {
            return base.Channel.Save_MELREMEX_IIDKAsync(id, data);
        }
        
        public void Save_MELREMEX_Recognition(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Recognition_SaveData data) {
            base.Channel.Save_MELREMEX_Recognition(id, data);
        }
        
        public System.Threading.Tasks.Task Save_MELREMEX_RecognitionAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Recognition_SaveData data) {
            return base.Channel.Save_MELREMEX_RecognitionAsync(id, data);
        }
        
        public void Save_MELREMEX_Driver(int id, SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SaveData data) {
            base.Channel.Save_MELREMEX_Driver(id, data);
        }
        
        public System.Threading.Tasks.Task Save_MELREMEX_DriverAsync(int id, SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SaveData data) {
            return base.Channel.Save_MELREMEX_DriverAsync(id, data);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_IIDK_SlimInfo Add_MELREMEX_IIDK(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_IIDK_SaveData data) {
            return base.Channel.Add_MELREMEX_IIDK(data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_IIDK_SlimInfo> Add_MELREMEX_IIDKAsync(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_IIDK_SaveData data) {
            return base.Channel.Add_MELREMEX_IIDKAsync(data);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Recognition_SlimInfo Add_MELREMEX_Recognition(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Recognition_SaveData data) {
            return base.Channel.Add_MELREMEX_Recognition(data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Recognition_SlimInfo> Add_MELREMEX_RecognitionAsync(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Recognition_SaveData data) {
            return base.Channel.Add_MELREMEX_RecognitionAsync(data);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SlimInfo Add_MELREMEX_Driver(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SaveData data) {
            return base.Channel.Add_MELREMEX_Driver(data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SlimInfo> Add_MELREMEX_DriverAsync(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SaveData data) {
            return base.Channel.Add_MELREMEX_DriverAsync(data);
        }
        
        public void UpdateSecurOSConfiguration(System.Guid iidkId) {
            base.Channel.UpdateSecurOSConfiguration(iidkId);
        }
        
        public System.Threading.Tasks.Task UpdateSecurOSConfigurationAsync(System.Guid iidkId) {
            return base.Channel.UpdateSecurOSConfigurationAsync(iidkId);
        }
        
        public System.Collections.Generic.Dictionary<string, string>[] GetSecureOSCameras(System.Guid iidkId) {
            return base.Channel.GetSecureOSCameras(iidkId);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string>[]> GetSecureOSCamerasAsync(System.Guid iidkId) {
            return base.Channel.GetSecureOSCamerasAsync(iidkId);
        }
        
        public void Add_MELREMEX_DriverEventPlayback(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_DriverEventPlaybackSaveData data) {
            base.Channel.Add_MELREMEX_DriverEventPlayback(data);
        }
        
        public System.Threading.Tasks.Task Add_MELREMEX_DriverEventPlaybackAsync(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_DriverEventPlaybackSaveData data) {
            return base.Channel.Add_MELREMEX_DriverEventPlaybackAsync(data);
        }
        
        public void Remove_MELREMEX_DriverEventPlayback(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_DriverEventPlaybackSlimInfo data) {
            base.Channel.Remove_MELREMEX_DriverEventPlayback(data);
        }
        
        public System.Threading.Tasks.Task Remove_MELREMEX_DriverEventPlaybackAsync(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_DriverEventPlaybackSlimInfo data) {
            return base.Channel.Remove_MELREMEX_DriverEventPlaybackAsync(data);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.Panasonic.PanasonicCameraCollectionResult LoadPanasonicConfiguration(System.Guid deviceServerId, string ip, string login, string password, int httpPort, int devType) {
            return base.Channel.LoadPanasonicConfiguration(deviceServerId, ip, login, password, httpPort, devType);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.Panasonic.PanasonicCameraCollectionResult> LoadPanasonicConfigurationAsync(System.Guid deviceServerId, string ip, string login, string password, int httpPort, int devType) {
            return base.Channel.LoadPanasonicConfigurationAsync(deviceServerId, ip, login, password, httpPort, devType);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.LDriverFullInfo[] UpdateBasIpDrivers(System.Guid serverID, SyteLin.RusGuard.Net.Services.Entities.LResourcePropertyValues[] resources, SyteLin.RusGuard.DAL.Entities.Driver.BasIp.BasIPVersion basIpVersion) {
            return base.Channel.UpdateBasIpDrivers(serverID, resources, basIpVersion);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.LDriverFullInfo[]> UpdateBasIpDriversAsync(System.Guid serverID, SyteLin.RusGuard.Net.Services.Entities.LResourcePropertyValues[] resources, SyteLin.RusGuard.DAL.Entities.Driver.BasIp.BasIPVersion basIpVersion) {
            return base.Channel.UpdateBasIpDriversAsync(serverID, resources, basIpVersion);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.NTechLab.NTechLabRecognitionServiceResult LoadNTechLabRecognitionServiceConfiguration(System.Guid deviceServerId, string ip, string login, string password) {
            return base.Channel.LoadNTechLabRecognitionServiceConfiguration(deviceServerId, ip, login, password);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.NTechLab.NTechLabRecognitionServiceResult> LoadNTechLabRecognitionServiceConfigurationAsync(System.Guid deviceServerId, string ip, string login, string password) {
            return base.Channel.LoadNTechLabRecognitionServiceConfigurationAsync(deviceServerId, ip, login, password);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.KeyKeeper.KeyKeeperControllerResult LoadKeyKeeperServiceConfiguration(System.Guid deviceServerId, string ip, string login, string password) {
            return base.Channel.LoadKeyKeeperServiceConfiguration(deviceServerId, ip, login, password);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.KeyKeeper.KeyKeeperControllerResult> LoadKeyKeeperServiceConfigurationAsync(System.Guid deviceServerId, string ip, string login, string password) {
            return base.Channel.LoadKeyKeeperServiceConfigurationAsync(deviceServerId, ip, login, password);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.KeyKeeper.CabinetStatus GetKeyKeeperSlotsStatus(System.Guid deviceServerId, System.Guid keyKeeperControllerId, System.Guid cabinetID) {
            return base.Channel.GetKeyKeeperSlotsStatus(deviceServerId, keyKeeperControllerId, cabinetID);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.KeyKeeper.CabinetStatus> GetKeyKeeperSlotsStatusAsync(System.Guid deviceServerId, System.Guid keyKeeperControllerId, System.Guid cabinetID) {
            return base.Channel.GetKeyKeeperSlotsStatusAsync(deviceServerId, keyKeeperControllerId, cabinetID);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.KeyKeeper.RoomKeyInfo GetKeyLocation(System.Guid deviceServerId, uint keyNumber) {
            return base.Channel.GetKeyLocation(deviceServerId, keyNumber);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.KeyKeeper.RoomKeyInfo> GetKeyLocationAsync(System.Guid deviceServerId, uint keyNumber) {
            return base.Channel.GetKeyLocationAsync(deviceServerId, keyNumber);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.NUUO.NUUOArchiveServerCollectionResult LoadNUUOConfiguration(System.Guid deviceServerId, string ip, string login, string password, int port) {
            return base.Channel.LoadNUUOConfiguration(deviceServerId, ip, login, password, port);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.NUUO.NUUOArchiveServerCollectionResult> LoadNUUOConfigurationAsync(System.Guid deviceServerId, string ip, string login, string password, int port) {
            return base.Channel.LoadNUUOConfigurationAsync(deviceServerId, ip, login, password, port);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.Trassir.TrassirIntegrationResult LoadTrassirConfiguration(System.Guid deviceServerId, string ip, int port, string login, string password, string passwordSDK) {
            return base.Channel.LoadTrassirConfiguration(deviceServerId, ip, port, login, password, passwordSDK);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.Trassir.TrassirIntegrationResult> LoadTrassirConfigurationAsync(System.Guid deviceServerId, string ip, int port, string login, string password, string passwordSDK) {
            return base.Channel.LoadTrassirConfigurationAsync(deviceServerId, ip, port, login, password, passwordSDK);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.Ivideon.IvideonCameraCollectionResult LoadServerConfiguration(System.Guid deviceServerId, string serverName, string password) {
            return base.Channel.LoadServerConfiguration(deviceServerId, serverName, password);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.Ivideon.IvideonCameraCollectionResult> LoadServerConfigurationAsync(System.Guid deviceServerId, string serverName, string password) {
            return base.Channel.LoadServerConfigurationAsync(deviceServerId, serverName, password);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.Ivideon.IvideonRemoteServerCollectionResult LoadPersonalCabinetConfiguration(System.Guid deviceServerId, string login, string password) {
            return base.Channel.LoadPersonalCabinetConfiguration(deviceServerId, login, password);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.Ivideon.IvideonRemoteServerCollectionResult> LoadPersonalCabinetConfigurationAsync(System.Guid deviceServerId, string login, string password) {
            return base.Channel.LoadPersonalCabinetConfigurationAsync(deviceServerId, login, password);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.BasIp.FindBasIpIntercomResult BroadcastFindBasIpDevices(System.Guid deviceServerId) {
            return base.Channel.BroadcastFindBasIpDevices(deviceServerId);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.BasIp.FindBasIpIntercomResult> BroadcastFindBasIpDevicesAsync(System.Guid deviceServerId) {
            return base.Channel.BroadcastFindBasIpDevicesAsync(deviceServerId);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.FindConvertersResult FindUsbCanConverters(System.Guid deviceServerId) {
            return base.Channel.FindUsbCanConverters(deviceServerId);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.FindConvertersResult> FindUsbCanConvertersAsync(System.Guid deviceServerId) {
            return base.Channel.FindUsbCanConvertersAsync(deviceServerId);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.LanCanConverter[] BroadcastFindLanConverters(System.Guid deviceServerId) {
            return base.Channel.BroadcastFindLanConverters(deviceServerId);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.LanCanConverter[]> BroadcastFindLanConvertersAsync(System.Guid deviceServerId) {
            return base.Channel.BroadcastFindLanConvertersAsync(deviceServerId);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.LanCanConverter FindLanConverter(System.Guid deviceServerId, System.Net.IPAddress address) {
            return base.Channel.FindLanConverter(deviceServerId, address);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.LanCanConverter> FindLanConverterAsync(System.Guid deviceServerId, System.Net.IPAddress address) {
            return base.Channel.FindLanConverterAsync(deviceServerId, address);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.FindControllersResult FindCanControllersViaCanConverter(System.Guid deviceServerId, SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.CanConverterAddress[] converters) {
            return base.Channel.FindCanControllersViaCanConverter(deviceServerId, converters);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.FindControllersResult> FindCanControllersViaCanConverterAsync(System.Guid deviceServerId, SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.CanConverterAddress[] converters) {
            return base.Channel.FindCanControllersViaCanConverterAsync(deviceServerId, converters);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.SetDevicesAddressBySidResult SetDevicesAddressBySidViaCanConverter(System.Guid deviceServerId, SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.CanDeviceNetConfig[] devices) {
            return base.Channel.SetDevicesAddressBySidViaCanConverter(deviceServerId, devices);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.SetDevicesAddressBySidResult> SetDevicesAddressBySidViaCanConverterAsync(System.Guid deviceServerId, SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.CanDeviceNetConfig[] devices) {
            return base.Channel.SetDevicesAddressBySidViaCanConverterAsync(deviceServerId, devices);
        }
        
        public void SetNetworkConfigurationToDevice(ulong MacAddress, SyteLin.RusGuard.DAL.Entities.Driver.NetConfiguration newConfiguration, System.Net.IPAddress address) {
            base.Channel.SetNetworkConfigurationToDevice(MacAddress, newConfiguration, address);
        }
        
        public System.Threading.Tasks.Task SetNetworkConfigurationToDeviceAsync(ulong MacAddress, SyteLin.RusGuard.DAL.Entities.Driver.NetConfiguration newConfiguration, System.Net.IPAddress address) {
            return base.Channel.SetNetworkConfigurationToDeviceAsync(MacAddress, newConfiguration, address);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.GetControllerConfigurationsResult GetControllerConfigurationsViaCanConverter(System.Guid deviceServerId, SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.CanDeviceNetConfig[] devices) {
            return base.Channel.GetControllerConfigurationsViaCanConverter(deviceServerId, devices);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.GetControllerConfigurationsResult> GetControllerConfigurationsViaCanConverterAsync(System.Guid deviceServerId, SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.CanDeviceNetConfig[] devices) {
            return base.Channel.GetControllerConfigurationsViaCanConverterAsync(deviceServerId, devices);
        }
        
        public System.Guid[] AddNestedCell(System.Guid parentCellId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.ScreenCellSaveData[] saveData) {
            return base.Channel.AddNestedCell(parentCellId, saveData);
        }
        
        public System.Threading.Tasks.Task<System.Guid[]> AddNestedCellAsync(System.Guid parentCellId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.ScreenCellSaveData[] saveData) {
            return base.Channel.AddNestedCellAsync(parentCellId, saveData);
        }
        
        public void SaveCell(SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.ScreenCellInfo[] saveData) {
            base.Channel.SaveCell(saveData);
        }
        
        public System.Threading.Tasks.Task SaveCellAsync(SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.ScreenCellInfo[] saveData) {
            return base.Channel.SaveCellAsync(saveData);
        }
        
        public void RemoveCell(System.Guid[] cellIds) {
            base.Channel.RemoveCell(cellIds);
        }
        
        public System.Threading.Tasks.Task RemoveCellAsync(System.Guid[] cellIds) {
            return base.Channel.RemoveCellAsync(cellIds);
        }
        
        public void SaveScreen(System.Guid screenId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.ScreenLayoutSaveData saveData) {
            base.Channel.SaveScreen(screenId, saveData);
        }
        
        public System.Threading.Tasks.Task SaveScreenAsync(System.Guid screenId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.ScreenLayoutSaveData saveData) {
            return base.Channel.SaveScreenAsync(screenId, saveData);
        }
        
        public void SetScreenCellContentToNone(System.Guid cellId) {
            base.Channel.SetScreenCellContentToNone(cellId);
        }
        
        public System.Threading.Tasks.Task SetScreenCellContentToNoneAsync(System.Guid cellId) {
            return base.Channel.SetScreenCellContentToNoneAsync(cellId);
        }
        
        public void SetScreenCellContentToPhotoIdentification(System.Guid cellId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.CellContentFotoIdentificationSaveData data) {
            base.Channel.SetScreenCellContentToPhotoIdentification(cellId, data);
        }
        
        public System.Threading.Tasks.Task SetScreenCellContentToPhotoIdentificationAsync(System.Guid cellId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.CellContentFotoIdentificationSaveData data) {
            return base.Channel.SetScreenCellContentToPhotoIdentificationAsync(cellId, data);
        }
        
        public void SetScreenCellContentToCamera(System.Guid cellId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.CellContent.Camera.CellContentCameraSaveData data) {
            base.Channel.SetScreenCellContentToCamera(cellId, data);
        }
        
        public System.Threading.Tasks.Task SetScreenCellContentToCameraAsync(System.Guid cellId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.CellContent.Camera.CellContentCameraSaveData data) {
            return base.Channel.SetScreenCellContentToCameraAsync(cellId, data);
        }
        
        public System.Guid AddEmailAddress(SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailAddressOwner owner, System.Guid ownerId, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailAddressSaveData data, bool partOfCreateOperation) {
            return base.Channel.AddEmailAddress(owner, ownerId, data, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddEmailAddressAsync(SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailAddressOwner owner, System.Guid ownerId, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailAddressSaveData data, bool partOfCreateOperation) {
            return base.Channel.AddEmailAddressAsync(owner, ownerId, data, partOfCreateOperation);
        }
        
        public void SaveEmailAddress(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailAddressSaveData data, bool partOfCreateOperation) {
            base.Channel.SaveEmailAddress(id, data, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SaveEmailAddressAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailAddressSaveData data, bool partOfCreateOperation) {
            return base.Channel.SaveEmailAddressAsync(id, data, partOfCreateOperation);
        }
        
        public void RemoveEmailAddress(System.Guid[] ids, bool partOfCreateOperation) {
            base.Channel.RemoveEmailAddress(ids, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task RemoveEmailAddressAsync(System.Guid[] ids, bool partOfCreateOperation) {
            return base.Channel.RemoveEmailAddressAsync(ids, partOfCreateOperation);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeyInfo ForceAssignAcsKeyForEmployee(System.Guid employeeId, int indexNumber, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeySaveData keyData, bool partOfCreateOperation) {
            return base.Channel.ForceAssignAcsKeyForEmployee(employeeId, indexNumber, keyData, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeyInfo> ForceAssignAcsKeyForEmployeeAsync(System.Guid employeeId, int indexNumber, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeySaveData keyData, bool partOfCreateOperation) {
            return base.Channel.ForceAssignAcsKeyForEmployeeAsync(employeeId, indexNumber, keyData, partOfCreateOperation);
        }
        
        public void SetStatusOfAcsKeyAsLost(long keyNumber, int indexNumber, System.Guid employeeID, bool partOfCreateOperation) {
            base.Channel.SetStatusOfAcsKeyAsLost(keyNumber, indexNumber, employeeID, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SetStatusOfAcsKeyAsLostAsync(long keyNumber, int indexNumber, System.Guid employeeID, bool partOfCreateOperation) {
            return base.Channel.SetStatusOfAcsKeyAsLostAsync(keyNumber, indexNumber, employeeID, partOfCreateOperation);
        }
        
        public void SetStatusOfAcsKeyAsClear(long keyNumber, System.Guid employeeID, bool partOfCreateOperation) {
            base.Channel.SetStatusOfAcsKeyAsClear(keyNumber, employeeID, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SetStatusOfAcsKeyAsClearAsync(long keyNumber, System.Guid employeeID, bool partOfCreateOperation) {
            return base.Channel.SetStatusOfAcsKeyAsClearAsync(keyNumber, employeeID, partOfCreateOperation);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.AccessPoint2CameraChain AddAccessPoint2CameraChain(SyteLin.RusGuard.DAL.Entities.Entity.AccessPoint2CameraSaveData saveData) {
            return base.Channel.AddAccessPoint2CameraChain(saveData);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.AccessPoint2CameraChain> AddAccessPoint2CameraChainAsync(SyteLin.RusGuard.DAL.Entities.Entity.AccessPoint2CameraSaveData saveData) {
            return base.Channel.AddAccessPoint2CameraChainAsync(saveData);
        }
        
        public void RemoveAccessPoint2CameraChain(System.Guid[] ids) {
            base.Channel.RemoveAccessPoint2CameraChain(ids);
        }
        
        public System.Threading.Tasks.Task RemoveAccessPoint2CameraChainAsync(System.Guid[] ids) {
            return base.Channel.RemoveAccessPoint2CameraChainAsync(ids);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.AccessPoint2CameraChain[] GetAccessPoint2CameraForAccessPoint(System.Guid[] driverId) {
            return base.Channel.GetAccessPoint2CameraForAccessPoint(driverId);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.AccessPoint2CameraChain[]> GetAccessPoint2CameraForAccessPointAsync(System.Guid[] driverId) {
            return base.Channel.GetAccessPoint2CameraForAccessPointAsync(driverId);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.AcsVehicle AddAcsVehicle(System.Guid VehicleGroupID, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.AcsVehicleSavedData data) {
            return base.Channel.AddAcsVehicle(VehicleGroupID, data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.AcsVehicle> AddAcsVehicleAsync(System.Guid VehicleGroupID, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.AcsVehicleSavedData data) {
            return base.Channel.AddAcsVehicleAsync(VehicleGroupID, data);
        }
        
        public void SaveAcsVehicle(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.AcsVehicleSavedData data) {
            base.Channel.SaveAcsVehicle(id, data);
        }
        
        public System.Threading.Tasks.Task SaveAcsVehicleAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.AcsVehicleSavedData data) {
            return base.Channel.SaveAcsVehicleAsync(id, data);
        }
        
        public void RemoveAcsVehicle(System.Guid id) {
            base.Channel.RemoveAcsVehicle(id);
        }
        
        public System.Threading.Tasks.Task RemoveAcsVehicleAsync(System.Guid id) {
            return base.Channel.RemoveAcsVehicleAsync(id);
        }
        
        public void MoveVehiclesToGroup(System.Guid groupId, System.Guid[] VehiclesIDs) {
            base.Channel.MoveVehiclesToGroup(groupId, VehiclesIDs);
        }
        
        public System.Threading.Tasks.Task MoveVehiclesToGroupAsync(System.Guid groupId, System.Guid[] VehiclesIDs) {
            return base.Channel.MoveVehiclesToGroupAsync(groupId, VehiclesIDs);
        }
        
        public System.Tuple<System.Guid[], System.Guid[]> AddEmployee2VehicleChain(System.Guid employeeId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.EmployeesVehicle[] vehicles) {
            return base.Channel.AddEmployee2VehicleChain(employeeId, vehicles);
        }
        
        public System.Threading.Tasks.Task<System.Tuple<System.Guid[], System.Guid[]>> AddEmployee2VehicleChainAsync(System.Guid employeeId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.EmployeesVehicle[] vehicles) {
            return base.Channel.AddEmployee2VehicleChainAsync(employeeId, vehicles);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.AcsVehicle[] GetVehicleForEmployee(System.Guid employeeId) {
            return base.Channel.GetVehicleForEmployee(employeeId);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.AcsVehicle[]> GetVehicleForEmployeeAsync(System.Guid employeeId) {
            return base.Channel.GetVehicleForEmployeeAsync(employeeId);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.AcsVehicle[] GetVehicleForEmployeeIncludeRemovedEmployees(System.Guid employeeId, bool includeRemovedEmployees) {
            return base.Channel.GetVehicleForEmployeeIncludeRemovedEmployees(employeeId, includeRemovedEmployees);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Vehicle.AcsVehicle[]> GetVehicleForEmployeeIncludeRemovedEmployeesAsync(System.Guid employeeId, bool includeRemovedEmployees) {
            return base.Channel.GetVehicleForEmployeeIncludeRemovedEmployeesAsync(employeeId, includeRemovedEmployees);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeFull[] GetEmployeesForVehicle(System.Guid vehicleId, bool includeRemoved) {
            return base.Channel.GetEmployeesForVehicle(vehicleId, includeRemoved);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeFull[]> GetEmployeesForVehicleAsync(System.Guid vehicleId, bool includeRemoved) {
            return base.Channel.GetEmployeesForVehicleAsync(vehicleId, includeRemoved);
        }
        
        public void RemoveAllEmployee2VehicleChainForEmployee(System.Guid employeeId) {
            base.Channel.RemoveAllEmployee2VehicleChainForEmployee(employeeId);
        }
        
        public System.Threading.Tasks.Task RemoveAllEmployee2VehicleChainForEmployeeAsync(System.Guid employeeId) {
            return base.Channel.RemoveAllEmployee2VehicleChainForEmployeeAsync(employeeId);
        }
        
        public long AddLogMessageForAccessPoint(System.Guid accessPointID, long keyNumber, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType subType, System.DateTime dateTime, string message, string details, System.Nullable<System.Guid> operatorID) {
            return base.Channel.AddLogMessageForAccessPoint(accessPointID, keyNumber, subType, dateTime, message, details, operatorID);
        }
        
        public System.Threading.Tasks.Task<long> AddLogMessageForAccessPointAsync(System.Guid accessPointID, long keyNumber, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType subType, System.DateTime dateTime, string message, string details, System.Nullable<System.Guid> operatorID) {
            return base.Channel.AddLogMessageForAccessPointAsync(accessPointID, keyNumber, subType, dateTime, message, details, operatorID);
        }
        
        public void SetAdditionalDateTimeValue(System.Guid ownerId, System.Guid fieldId, System.Nullable<System.DateTime> value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            base.Channel.SetAdditionalDateTimeValue(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public System.Threading.Tasks.Task SetAdditionalDateTimeValueAsync(System.Guid ownerId, System.Guid fieldId, System.Nullable<System.DateTime> value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            return base.Channel.SetAdditionalDateTimeValueAsync(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public void SetAdditionalIntValue(System.Guid ownerId, System.Guid fieldId, System.Nullable<int> value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            base.Channel.SetAdditionalIntValue(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public System.Threading.Tasks.Task SetAdditionalIntValueAsync(System.Guid ownerId, System.Guid fieldId, System.Nullable<int> value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            return base.Channel.SetAdditionalIntValueAsync(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public void SetAdditionalDoubleValue(System.Guid ownerId, System.Guid fieldId, System.Nullable<double> value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            base.Channel.SetAdditionalDoubleValue(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public System.Threading.Tasks.Task SetAdditionalDoubleValueAsync(System.Guid ownerId, System.Guid fieldId, System.Nullable<double> value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            return base.Channel.SetAdditionalDoubleValueAsync(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public void SetAdditionalColorValue(System.Guid ownerId, System.Guid fieldId, byte[] value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            base.Channel.SetAdditionalColorValue(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public System.Threading.Tasks.Task SetAdditionalColorValueAsync(System.Guid ownerId, System.Guid fieldId, byte[] value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            return base.Channel.SetAdditionalColorValueAsync(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public void SetAdditionalListValue(System.Guid ownerId, System.Guid fieldId, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.ListItem value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            base.Channel.SetAdditionalListValue(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public System.Threading.Tasks.Task SetAdditionalListValueAsync(System.Guid ownerId, System.Guid fieldId, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.ListItem value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            return base.Channel.SetAdditionalListValueAsync(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public void SetAdditionalStringValue(System.Guid ownerId, System.Guid fieldId, string value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            base.Channel.SetAdditionalStringValue(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public System.Threading.Tasks.Task SetAdditionalStringValueAsync(System.Guid ownerId, System.Guid fieldId, string value, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            return base.Channel.SetAdditionalStringValueAsync(ownerId, fieldId, value, partOfCreateOperation, savedFieldContext);
        }
        
        public void SetAdditionalFieldsVlaues(System.Guid ownerId, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddDateTimeInfo[] addDateTimeInfos, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddDoubleInfo[] addDoubleInfo, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddIntInfo[] addIntInfos, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddStringInfo[] addStringInfos, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddColorInfo[] addColorInfo, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddListInfo[] addListInfo, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            base.Channel.SetAdditionalFieldsVlaues(ownerId, addDateTimeInfos, addDoubleInfo, addIntInfos, addStringInfos, addColorInfo, addListInfo, partOfCreateOperation, savedFieldContext);
        }
        
        public System.Threading.Tasks.Task SetAdditionalFieldsVlauesAsync(System.Guid ownerId, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddDateTimeInfo[] addDateTimeInfos, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddDoubleInfo[] addDoubleInfo, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddIntInfo[] addIntInfos, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddStringInfo[] addStringInfos, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddColorInfo[] addColorInfo, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AddListInfo[] addListInfo, bool partOfCreateOperation, SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.SavedFieldContext savedFieldContext) {
            return base.Channel.SetAdditionalFieldsVlauesAsync(ownerId, addDateTimeInfos, addDoubleInfo, addIntInfos, addStringInfos, addColorInfo, addListInfo, partOfCreateOperation, savedFieldContext);
        }
        
        public System.Guid AddField(SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AdditionalFieldBase field) {
            return base.Channel.AddField(field);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddFieldAsync(SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AdditionalFieldBase field) {
            return base.Channel.AddFieldAsync(field);
        }
        
        public void SaveField(SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AdditionalFieldBase field) {
            base.Channel.SaveField(field);
        }
        
        public System.Threading.Tasks.Task SaveFieldAsync(SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.AdditionalFieldBase field) {
            return base.Channel.SaveFieldAsync(field);
        }
        
        public void DeleteFields(System.Guid[] ids) {
            base.Channel.DeleteFields(ids);
        }
        
        public System.Threading.Tasks.Task DeleteFieldsAsync(System.Guid[] ids) {
            return base.Channel.DeleteFieldsAsync(ids);
        }
        
        public System.Guid AddPhotoOrder(SyteLin.RusGuard.DAL.Entities.Entity.Photo.PhotoOrder photoOrder) {
            return base.Channel.AddPhotoOrder(photoOrder);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddPhotoOrderAsync(SyteLin.RusGuard.DAL.Entities.Entity.Photo.PhotoOrder photoOrder) {
            return base.Channel.AddPhotoOrderAsync(photoOrder);
        }
        
        public void SavePhotoOrder(SyteLin.RusGuard.DAL.Entities.Entity.Photo.PhotoOrder photoOrder) {
            base.Channel.SavePhotoOrder(photoOrder);
        }
        
        public System.Threading.Tasks.Task SavePhotoOrderAsync(SyteLin.RusGuard.DAL.Entities.Entity.Photo.PhotoOrder photoOrder) {
            return base.Channel.SavePhotoOrderAsync(photoOrder);
        }
        
        public void DeletePhotoFields(System.Guid[] ids) {
            base.Channel.DeletePhotoFields(ids);
        }
        
        public System.Threading.Tasks.Task DeletePhotoFieldsAsync(System.Guid[] ids) {
            return base.Channel.DeletePhotoFieldsAsync(ids);
        }
        
        public System.Tuple<SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelElementSlimInfo[], SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelElementSlimInfo[], SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelElementSlimInfo[]> SaveAcsBoxAccessElements(System.Guid boxAccessLevelId, System.Guid[] deletedElements, SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelElementSlimInfo[] editedElements, SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessElementSaveInfo[] addedElements) {
            return base.Channel.SaveAcsBoxAccessElements(boxAccessLevelId, deletedElements, editedElements, addedElements);
        }
        
        public System.Threading.Tasks.Task<System.Tuple<SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelElementSlimInfo[], SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelElementSlimInfo[], SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelElementSlimInfo[]>> SaveAcsBoxAccessElementsAsync(System.Guid boxAccessLevelId, System.Guid[] deletedElements, SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelElementSlimInfo[] editedElements, SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessElementSaveInfo[] addedElements) {
            return base.Channel.SaveAcsBoxAccessElementsAsync(boxAccessLevelId, deletedElements, editedElements, addedElements);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelSlimInfo AddAcsBoxAccessLevel(SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelSaveData data, System.Guid[] tagIDs) {
            return base.Channel.AddAcsBoxAccessLevel(data, tagIDs);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelSlimInfo> AddAcsBoxAccessLevelAsync(SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelSaveData data, System.Guid[] tagIDs) {
            return base.Channel.AddAcsBoxAccessLevelAsync(data, tagIDs);
        }
        
        public void SaveAcsBoxAccessLevel(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelSaveData data, System.Guid[] tagIDs) {
            base.Channel.SaveAcsBoxAccessLevel(id, data, tagIDs);
        }
        
        public System.Threading.Tasks.Task SaveAcsBoxAccessLevelAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelSaveData data, System.Guid[] tagIDs) {
            return base.Channel.SaveAcsBoxAccessLevelAsync(id, data, tagIDs);
        }
        
        public void RemoveAcsBoxAccessLevel(System.Guid id, System.Guid[] accessElementIds) {
            base.Channel.RemoveAcsBoxAccessLevel(id, accessElementIds);
        }
        
        public System.Threading.Tasks.Task RemoveAcsBoxAccessLevelAsync(System.Guid id, System.Guid[] accessElementIds) {
            return base.Channel.RemoveAcsBoxAccessLevelAsync(id, accessElementIds);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSlimInfo AddAcsAccessLevel(SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSaveData data, System.Guid[] tagIDs) {
            return base.Channel.AddAcsAccessLevel(data, tagIDs);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSlimInfo> AddAcsAccessLevelAsync(SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSaveData data, System.Guid[] tagIDs) {
            return base.Channel.AddAcsAccessLevelAsync(data, tagIDs);
        }
        
        public void RemoveAlcoGroup(System.Guid id) {
            base.Channel.RemoveAlcoGroup(id);
        }
        
        public System.Threading.Tasks.Task RemoveAlcoGroupAsync(System.Guid id) {
            return base.Channel.RemoveAlcoGroupAsync(id);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AlcoGroup.AcsAlcoGroupSlimInfo AddAlcoGroup(SyteLin.RusGuard.DAL.Entities.Entity.ACS.AlcoGroup.AcsAlcoGroupSaveData data) {
            return base.Channel.AddAlcoGroup(data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.AlcoGroup.AcsAlcoGroupSlimInfo> AddAlcoGroupAsync(SyteLin.RusGuard.DAL.Entities.Entity.ACS.AlcoGroup.AcsAlcoGroupSaveData data) {
            return base.Channel.AddAlcoGroupAsync(data);
        }
        
        public void AlcoGroupChangePriority(System.Guid[] ids) {
            base.Channel.AlcoGroupChangePriority(ids);
        }
        
        public System.Threading.Tasks.Task AlcoGroupChangePriorityAsync(System.Guid[] ids) {
            return base.Channel.AlcoGroupChangePriorityAsync(ids);
        }
        
        public void SaveAlcoGroup(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AlcoGroup.AcsAlcoGroupSaveData data) {
            base.Channel.SaveAlcoGroup(id, data);
        }
        
        public System.Threading.Tasks.Task SaveAlcoGroupAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AlcoGroup.AcsAlcoGroupSaveData data) {
            return base.Channel.SaveAlcoGroupAsync(id, data);
        }
        
        public void SetEmployees2AlcoGroup(System.Guid alcoGroupId, System.Guid[] employeesIds, System.Guid[] deletedEmployeesIds) {
            base.Channel.SetEmployees2AlcoGroup(alcoGroupId, employeesIds, deletedEmployeesIds);
        }
        
        public System.Threading.Tasks.Task SetEmployees2AlcoGroupAsync(System.Guid alcoGroupId, System.Guid[] employeesIds, System.Guid[] deletedEmployeesIds) {
            return base.Channel.SetEmployees2AlcoGroupAsync(alcoGroupId, employeesIds, deletedEmployeesIds);
        }
        
        public void AddEmployeePositionsToAlcoGroup(System.Guid alcoGroupId, System.Guid[] positionIds) {
            base.Channel.AddEmployeePositionsToAlcoGroup(alcoGroupId, positionIds);
        }
        
        public System.Threading.Tasks.Task AddEmployeePositionsToAlcoGroupAsync(System.Guid alcoGroupId, System.Guid[] positionIds) {
            return base.Channel.AddEmployeePositionsToAlcoGroupAsync(alcoGroupId, positionIds);
        }
        
        public void SetPositionCodesToAlcoGroup(System.Guid alcoGroupId, string[] codes) {
            base.Channel.SetPositionCodesToAlcoGroup(alcoGroupId, codes);
        }
        
        public System.Threading.Tasks.Task SetPositionCodesToAlcoGroupAsync(System.Guid alcoGroupId, string[] codes) {
            return base.Channel.SetPositionCodesToAlcoGroupAsync(alcoGroupId, codes);
        }
        
        public void SetBiometricPermissions(SyteLin.RusGuard.DAL.Entities.Entity.StorageState.CardTypeBiometricPermission[] perms) {
            base.Channel.SetBiometricPermissions(perms);
        }
        
        public System.Threading.Tasks.Task SetBiometricPermissionsAsync(SyteLin.RusGuard.DAL.Entities.Entity.StorageState.CardTypeBiometricPermission[] perms) {
            return base.Channel.SetBiometricPermissionsAsync(perms);
        }
        
        public void AddEmployeeGroupsToAlcoGroup(System.Guid alcoGroupId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AlcoGroup.EmployeeGroupForAlcoGroup[] groups) {
            base.Channel.AddEmployeeGroupsToAlcoGroup(alcoGroupId, groups);
        }
        
        public System.Threading.Tasks.Task AddEmployeeGroupsToAlcoGroupAsync(System.Guid alcoGroupId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AlcoGroup.EmployeeGroupForAlcoGroup[] groups) {
            return base.Channel.AddEmployeeGroupsToAlcoGroupAsync(alcoGroupId, groups);
        }
        
        public void SaveAcsAccessLevel(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSaveData data, System.Guid[] tagIDs) {
            base.Channel.SaveAcsAccessLevel(id, data, tagIDs);
        }
        
        public System.Threading.Tasks.Task SaveAcsAccessLevelAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSaveData data, System.Guid[] tagIDs) {
            return base.Channel.SaveAcsAccessLevelAsync(id, data, tagIDs);
        }
        
        public void RemoveAcsAccessLevel(System.Guid id, System.Guid[] accessPointIds) {
            base.Channel.RemoveAcsAccessLevel(id, accessPointIds);
        }
        
        public System.Threading.Tasks.Task RemoveAcsAccessLevelAsync(System.Guid id, System.Guid[] accessPointIds) {
            return base.Channel.RemoveAcsAccessLevelAsync(id, accessPointIds);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSlimInfo AddAcsAccessPoint(System.Guid acsAccessLevelId, System.Guid acsAccessPointDriverId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSaveData data) {
            return base.Channel.AddAcsAccessPoint(acsAccessLevelId, acsAccessPointDriverId, data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSlimInfo> AddAcsAccessPointAsync(System.Guid acsAccessLevelId, System.Guid acsAccessPointDriverId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSaveData data) {
            return base.Channel.AddAcsAccessPointAsync(acsAccessLevelId, acsAccessPointDriverId, data);
        }
        
        public void SaveAcsAccessPoint(System.Guid accessPointId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSaveData data) {
            base.Channel.SaveAcsAccessPoint(accessPointId, data);
        }
        
        public System.Threading.Tasks.Task SaveAcsAccessPointAsync(System.Guid accessPointId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSaveData data) {
            return base.Channel.SaveAcsAccessPointAsync(accessPointId, data);
        }
        
        public void RemoveAcsAccessPoint(System.Guid id) {
            base.Channel.RemoveAcsAccessPoint(id);
        }
        
        public System.Threading.Tasks.Task RemoveAcsAccessPointAsync(System.Guid id) {
            return base.Channel.RemoveAcsAccessPointAsync(id);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSlimInfo ReplaceAccessPointDriver(System.Guid accessPointId, System.Guid acsAccessLevelId, System.Guid oldAcsAccessPointDriverId, System.Guid acsAccessPointDriverId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSaveData data) {
            return base.Channel.ReplaceAccessPointDriver(accessPointId, acsAccessLevelId, oldAcsAccessPointDriverId, acsAccessPointDriverId, data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSlimInfo> ReplaceAccessPointDriverAsync(System.Guid accessPointId, System.Guid acsAccessLevelId, System.Guid oldAcsAccessPointDriverId, System.Guid acsAccessPointDriverId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSaveData data) {
            return base.Channel.ReplaceAccessPointDriverAsync(accessPointId, acsAccessLevelId, oldAcsAccessPointDriverId, acsAccessPointDriverId, data);
        }
        
        public System.Guid[] AddEmployeesToSecurityGroup(System.Guid securityGroup, System.Guid[] employeeIds) {
            return base.Channel.AddEmployeesToSecurityGroup(securityGroup, employeeIds);
        }
        
        public System.Threading.Tasks.Task<System.Guid[]> AddEmployeesToSecurityGroupAsync(System.Guid securityGroup, System.Guid[] employeeIds) {
            return base.Channel.AddEmployeesToSecurityGroupAsync(securityGroup, employeeIds);
        }
        
        public void RemoveEmployeesToSecurityGroup(System.Guid securityGroup, System.Guid[] employeeIds) {
            base.Channel.RemoveEmployeesToSecurityGroup(securityGroup, employeeIds);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeesToSecurityGroupAsync(System.Guid securityGroup, System.Guid[] employeeIds) {
            return base.Channel.RemoveEmployeesToSecurityGroupAsync(securityGroup, employeeIds);
        }
        
        public void AddAccessLevelsToEmployeeWithPeriod(System.Guid employeeID, System.Tuple<System.Guid, System.Nullable<System.DateTime>>[] accessLevelInfo, bool partOfCreateOperation) {
            base.Channel.AddAccessLevelsToEmployeeWithPeriod(employeeID, accessLevelInfo, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task AddAccessLevelsToEmployeeWithPeriodAsync(System.Guid employeeID, System.Tuple<System.Guid, System.Nullable<System.DateTime>>[] accessLevelInfo, bool partOfCreateOperation) {
            return base.Channel.AddAccessLevelsToEmployeeWithPeriodAsync(employeeID, accessLevelInfo, partOfCreateOperation);
        }
        
        public void AddAccessLevelsToEmployeeGroupWithPeriod(System.Guid employeeGroupID, System.Tuple<System.Guid, System.Nullable<System.DateTime>>[] accessLevelInfo) {
            base.Channel.AddAccessLevelsToEmployeeGroupWithPeriod(employeeGroupID, accessLevelInfo);
        }
        
        public System.Threading.Tasks.Task AddAccessLevelsToEmployeeGroupWithPeriodAsync(System.Guid employeeGroupID, System.Tuple<System.Guid, System.Nullable<System.DateTime>>[] accessLevelInfo) {
            return base.Channel.AddAccessLevelsToEmployeeGroupWithPeriodAsync(employeeGroupID, accessLevelInfo);
        }
        
        public void AddAccessLevelsToEmployee(System.Guid employeeID, System.Guid[] accessLevelIDs) {
            base.Channel.AddAccessLevelsToEmployee(employeeID, accessLevelIDs);
        }
        
        public System.Threading.Tasks.Task AddAccessLevelsToEmployeeAsync(System.Guid employeeID, System.Guid[] accessLevelIDs) {
            return base.Channel.AddAccessLevelsToEmployeeAsync(employeeID, accessLevelIDs);
        }
        
        public void AddAccessLevelsToEmployeeGroup(System.Guid employeeGroupID, System.Guid[] accessLevelIDs) {
            base.Channel.AddAccessLevelsToEmployeeGroup(employeeGroupID, accessLevelIDs);
        }
        
        public System.Threading.Tasks.Task AddAccessLevelsToEmployeeGroupAsync(System.Guid employeeGroupID, System.Guid[] accessLevelIDs) {
            return base.Channel.AddAccessLevelsToEmployeeGroupAsync(employeeGroupID, accessLevelIDs);
        }
        
        public void RemoveAccessLevelsFromEmployeeForce(System.Guid employeeID, System.Tuple<System.Guid, System.Nullable<System.DateTime>>[] accessLevelInfo) {
            base.Channel.RemoveAccessLevelsFromEmployeeForce(employeeID, accessLevelInfo);
        }
        
        public System.Threading.Tasks.Task RemoveAccessLevelsFromEmployeeForceAsync(System.Guid employeeID, System.Tuple<System.Guid, System.Nullable<System.DateTime>>[] accessLevelInfo) {
            return base.Channel.RemoveAccessLevelsFromEmployeeForceAsync(employeeID, accessLevelInfo);
        }
        
        public void AddAccessLevelsToEmployeeForce(System.Guid employeeID, System.Tuple<System.Guid, System.Nullable<System.DateTime>>[] accessLevelInfo) {
            base.Channel.AddAccessLevelsToEmployeeForce(employeeID, accessLevelInfo);
        }
        
        public System.Threading.Tasks.Task AddAccessLevelsToEmployeeForceAsync(System.Guid employeeID, System.Tuple<System.Guid, System.Nullable<System.DateTime>>[] accessLevelInfo) {
            return base.Channel.AddAccessLevelsToEmployeeForceAsync(employeeID, accessLevelInfo);
        }
        
        public void RemoveAccessLevelFromEmployee(System.Guid employeeID, System.Guid[] accessLevelIDs) {
            base.Channel.RemoveAccessLevelFromEmployee(employeeID, accessLevelIDs);
        }
        
        public System.Threading.Tasks.Task RemoveAccessLevelFromEmployeeAsync(System.Guid employeeID, System.Guid[] accessLevelIDs) {
            return base.Channel.RemoveAccessLevelFromEmployeeAsync(employeeID, accessLevelIDs);
        }
        
        public void RemoveAccessLevelFromEmployeeGroup(System.Guid employeeGroupID, System.Guid[] accessLevelIDs) {
            base.Channel.RemoveAccessLevelFromEmployeeGroup(employeeGroupID, accessLevelIDs);
        }
        
        public System.Threading.Tasks.Task RemoveAccessLevelFromEmployeeGroupAsync(System.Guid employeeGroupID, System.Guid[] accessLevelIDs) {
            return base.Channel.RemoveAccessLevelFromEmployeeGroupAsync(employeeGroupID, accessLevelIDs);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.LAccessLevelsData GetAccessLevelsByEmployeeID(System.Guid employeeID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelsOwner accessLevelsOwner) {
            return base.Channel.GetAccessLevelsByEmployeeID(employeeID, pageNumber, pageSize, sortedColumn, sortOrder, accessLevelsOwner);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.LAccessLevelsData> GetAccessLevelsByEmployeeIDAsync(System.Guid employeeID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelsOwner accessLevelsOwner) {
            return base.Channel.GetAccessLevelsByEmployeeIDAsync(employeeID, pageNumber, pageSize, sortedColumn, sortOrder, accessLevelsOwner);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.LAccessLevelsData GetAccessLevelsByEmployeeIDIncludeRemovedEmployees(System.Guid employeeID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelsOwner accessLevelsOwner, bool includeRemovedEmployees, bool ignoreRights) {
            return base.Channel.GetAccessLevelsByEmployeeIDIncludeRemovedEmployees(employeeID, pageNumber, pageSize, sortedColumn, sortOrder, accessLevelsOwner, includeRemovedEmployees, ignoreRights);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.LAccessLevelsData> GetAccessLevelsByEmployeeIDIncludeRemovedEmployeesAsync(System.Guid employeeID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelsOwner accessLevelsOwner, bool includeRemovedEmployees, bool ignoreRights) {
            return base.Channel.GetAccessLevelsByEmployeeIDIncludeRemovedEmployeesAsync(employeeID, pageNumber, pageSize, sortedColumn, sortOrder, accessLevelsOwner, includeRemovedEmployees, ignoreRights);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSimpleInfo[] GetAccessLevelsByDriverID(System.Guid driverID) {
            return base.Channel.GetAccessLevelsByDriverID(driverID);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSimpleInfo[]> GetAccessLevelsByDriverIDAsync(System.Guid driverID) {
            return base.Channel.GetAccessLevelsByDriverIDAsync(driverID);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.StorageState.CardTypeBiometricPermission[] GetBiometricPermissions() {
            return base.Channel.GetBiometricPermissions();
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.StorageState.CardTypeBiometricPermission[]> GetBiometricPermissionsAsync() {
            return base.Channel.GetBiometricPermissionsAsync();
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.LAccessLevelsData GetAccessLevelsByEmployeeGroupID(System.Guid employeeGroupID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelsOwner accessLevelsOwner) {
            return base.Channel.GetAccessLevelsByEmployeeGroupID(employeeGroupID, pageNumber, pageSize, sortedColumn, sortOrder, accessLevelsOwner);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.LAccessLevelsData> GetAccessLevelsByEmployeeGroupIDAsync(System.Guid employeeGroupID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelsOwner accessLevelsOwner) {
            return base.Channel.GetAccessLevelsByEmployeeGroupIDAsync(employeeGroupID, pageNumber, pageSize, sortedColumn, sortOrder, accessLevelsOwner);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.LAccessLevelsData GetAllAccessLevelsByEmployeeGroupID(System.Guid employeeGroupID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelsOwner accessLevelsOwner) {
            return base.Channel.GetAllAccessLevelsByEmployeeGroupID(employeeGroupID, pageNumber, pageSize, sortedColumn, sortOrder, accessLevelsOwner);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.LAccessLevelsData> GetAllAccessLevelsByEmployeeGroupIDAsync(System.Guid employeeGroupID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelsOwner accessLevelsOwner) {
            return base.Channel.GetAllAccessLevelsByEmployeeGroupIDAsync(employeeGroupID, pageNumber, pageSize, sortedColumn, sortOrder, accessLevelsOwner);
        }
        
        public void SetUseEmployeeParentAccessLevel(System.Guid employeeID, bool isUseParentAccessLevel, bool partOfCreateOperation) {
            base.Channel.SetUseEmployeeParentAccessLevel(employeeID, isUseParentAccessLevel, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SetUseEmployeeParentAccessLevelAsync(System.Guid employeeID, bool isUseParentAccessLevel, bool partOfCreateOperation) {
            return base.Channel.SetUseEmployeeParentAccessLevelAsync(employeeID, isUseParentAccessLevel, partOfCreateOperation);
        }
        
        public void SetUseEmployeeGroupParentAccessLevel(System.Guid employeeGroupID, bool isUseParentAccessLevel, bool partOfCreateOperation) {
            base.Channel.SetUseEmployeeGroupParentAccessLevel(employeeGroupID, isUseParentAccessLevel, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SetUseEmployeeGroupParentAccessLevelAsync(System.Guid employeeGroupID, bool isUseParentAccessLevel, bool partOfCreateOperation) {
            return base.Channel.SetUseEmployeeGroupParentAccessLevelAsync(employeeGroupID, isUseParentAccessLevel, partOfCreateOperation);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.StorageState.LChangedKeys GetKeysChanges(System.Guid idDriver) {
            return base.Channel.GetKeysChanges(idDriver);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.StorageState.LChangedKeys> GetKeysChangesAsync(System.Guid idDriver) {
            return base.Channel.GetKeysChangesAsync(idDriver);
        }
        
        public void ProcessOnChangeDriver(System.Guid driverID, string driverType) {
            base.Channel.ProcessOnChangeDriver(driverID, driverType);
        }
        
        public System.Threading.Tasks.Task ProcessOnChangeDriverAsync(System.Guid driverID, string driverType) {
            return base.Channel.ProcessOnChangeDriverAsync(driverID, driverType);
        }
        
        public void ProcessSyncDriver(System.Guid processDriverID, System.Guid connectionId, System.Guid[] driverIDs, SyteLin.RusGuard.DriverBase.DriverInterface.ProcessingData processingData) {
            base.Channel.ProcessSyncDriver(processDriverID, connectionId, driverIDs, processingData);
        }
        
        public System.Threading.Tasks.Task ProcessSyncDriverAsync(System.Guid processDriverID, System.Guid connectionId, System.Guid[] driverIDs, SyteLin.RusGuard.DriverBase.DriverInterface.ProcessingData processingData) {
            return base.Channel.ProcessSyncDriverAsync(processDriverID, connectionId, driverIDs, processingData);
        }
        
        public void ProcessSyncDriverLight(System.Guid processDriverID, System.Guid connectionId, System.Guid[] driverIDs) {
            base.Channel.ProcessSyncDriverLight(processDriverID, connectionId, driverIDs);
        }
        
        public System.Threading.Tasks.Task ProcessSyncDriverLightAsync(System.Guid processDriverID, System.Guid connectionId, System.Guid[] driverIDs) {
            return base.Channel.ProcessSyncDriverLightAsync(processDriverID, connectionId, driverIDs);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.StorageState.LChangedCustomizableDays GetCustomizableDaysChanges(System.Guid driverID) {
            return base.Channel.GetCustomizableDaysChanges(driverID);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.StorageState.LChangedCustomizableDays> GetCustomizableDaysChangesAsync(System.Guid driverID) {
            return base.Channel.GetCustomizableDaysChangesAsync(driverID);
        }
        
        public void Import(byte[] data) {
            base.Channel.Import(data);
        }
        
        public System.Threading.Tasks.Task ImportAsync(byte[] data) {
            return base.Channel.ImportAsync(data);
        }
        
        public SyteLin.RusGuard.Net.Services.Entities.DeviceDriverInfo[] UpdateDeviceDrivers(SyteLin.RusGuard.Net.Services.Entities.DeviceDriverInfo[] driversTreeInfo, bool ignoreInvalidProps) {
            return base.Channel.UpdateDeviceDrivers(driversTreeInfo, ignoreInvalidProps);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.Net.Services.Entities.DeviceDriverInfo[]> UpdateDeviceDriversAsync(SyteLin.RusGuard.Net.Services.Entities.DeviceDriverInfo[] driversTreeInfo, bool ignoreInvalidProps) {
            return base.Channel.UpdateDeviceDriversAsync(driversTreeInfo, ignoreInvalidProps);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceInfo AddWorkplace(SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceSaveData data) {
            return base.Channel.AddWorkplace(data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceInfo> AddWorkplaceAsync(SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceSaveData data) {
            return base.Channel.AddWorkplaceAsync(data);
        }
        
        public void SaveWorkplace(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceSaveData data) {
            base.Channel.SaveWorkplace(id, data);
        }
        
        public System.Threading.Tasks.Task SaveWorkplaceAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceSaveData data) {
            return base.Channel.SaveWorkplaceAsync(id, data);
        }
        
        public void RemoveWorkplace(System.Guid id) {
            base.Channel.RemoveWorkplace(id);
        }
        
        public System.Threading.Tasks.Task RemoveWorkplaceAsync(System.Guid id) {
            return base.Channel.RemoveWorkplaceAsync(id);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleInfo AddWorkplaceModule(System.Guid workplaceId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleType moduleType, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleSaveData data) {
            return base.Channel.AddWorkplaceModule(workplaceId, moduleType, data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleInfo> AddWorkplaceModuleAsync(System.Guid workplaceId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleType moduleType, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleSaveData data) {
            return base.Channel.AddWorkplaceModuleAsync(workplaceId, moduleType, data);
        }
        
        public void SaveWorkplaceModule(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleSaveData data) {
            base.Channel.SaveWorkplaceModule(id, data);
        }
        
        public System.Threading.Tasks.Task SaveWorkplaceModuleAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleSaveData data) {
            return base.Channel.SaveWorkplaceModuleAsync(id, data);
        }
        
        public void RemoveWorkplaceModule(System.Guid id) {
            base.Channel.RemoveWorkplaceModule(id);
        }
        
        public System.Threading.Tasks.Task RemoveWorkplaceModuleAsync(System.Guid id) {
            return base.Channel.RemoveWorkplaceModuleAsync(id);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapInfo AddRootMap(System.Guid mapsWorkplaceModuleId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapSaveData data) {
            return base.Channel.AddRootMap(mapsWorkplaceModuleId, data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapInfo> AddRootMapAsync(System.Guid mapsWorkplaceModuleId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapSaveData data) {
            return base.Channel.AddRootMapAsync(mapsWorkplaceModuleId, data);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapInfo AddMap(System.Guid rootMapId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapSaveData data) {
            return base.Channel.AddMap(rootMapId, data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapInfo> AddMapAsync(System.Guid rootMapId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapSaveData data) {
            return base.Channel.AddMapAsync(rootMapId, data);
        }
        
        public void SaveMap(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapSaveData data) {
            base.Channel.SaveMap(id, data);
        }
        
        public System.Threading.Tasks.Task SaveMapAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapSaveData data) {
            return base.Channel.SaveMapAsync(id, data);
        }
        
        public void RemoveMap(System.Guid id) {
            base.Channel.RemoveMap(id);
        }
        
        public System.Threading.Tasks.Task RemoveMapAsync(System.Guid id) {
            return base.Channel.RemoveMapAsync(id);
        }
        
        public void SetMapImage(System.Guid mapId, byte[] image) {
            base.Channel.SetMapImage(mapId, image);
        }
        
        public System.Threading.Tasks.Task SetMapImageAsync(System.Guid mapId, byte[] image) {
            return base.Channel.SetMapImageAsync(mapId, image);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.Tag.TagFullInfo[] GetTagsByClaim(string claim) {
            return base.Channel.GetTagsByClaim(claim);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.Tag.TagFullInfo[]> GetTagsByClaimAsync(string claim) {
            return base.Channel.GetTagsByClaimAsync(claim);
        }
        
        public void SetVariable(SyteLin.RusGuard.DAL.Entities.Entity.VariableInfo data) {
            base.Channel.SetVariable(data);
        }
        
        public System.Threading.Tasks.Task SetVariableAsync(SyteLin.RusGuard.DAL.Entities.Entity.VariableInfo data) {
            return base.Channel.SetVariableAsync(data);
        }
        
        public System.Guid AddNetwork(System.Guid networkId, string gatewayUrl) {
            return base.Channel.AddNetwork(networkId, gatewayUrl);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddNetworkAsync(System.Guid networkId, string gatewayUrl) {
            return base.Channel.AddNetworkAsync(networkId, gatewayUrl);
        }
        
        public void RemoveNetwork(System.Guid networkId) {
            base.Channel.RemoveNetwork(networkId);
        }
        
        public System.Threading.Tasks.Task RemoveNetworkAsync(System.Guid networkId) {
            return base.Channel.RemoveNetworkAsync(networkId);
        }
        
        public System.Guid AddLocalServer(SyteLin.RusGuard.DAL.Entities.Entity.ServerType serverType, string url) {
            return base.Channel.AddLocalServer(serverType, url);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddLocalServerAsync(SyteLin.RusGuard.DAL.Entities.Entity.ServerType serverType, string url) {
            return base.Channel.AddLocalServerAsync(serverType, url);
        }
        
        public System.Guid AddServer(System.Guid networkId, SyteLin.RusGuard.DAL.Entities.Entity.ServerType serverType, string url) {
            return base.Channel.AddServer(networkId, serverType, url);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddServerAsync(System.Guid networkId, SyteLin.RusGuard.DAL.Entities.Entity.ServerType serverType, string url) {
            return base.Channel.AddServerAsync(networkId, serverType, url);
        }
        
        public void RemoveServer(System.Guid serverId) {
            base.Channel.RemoveServer(serverId);
        }
        
        public System.Threading.Tasks.Task RemoveServerAsync(System.Guid serverId) {
            return base.Channel.RemoveServerAsync(serverId);
        }
        
        public System.Guid AddRootDriverProps(System.Guid serverId, string driverType, SyteLin.RusGuard.Net.Services.Entities.LPropertyValue[] properties) {
            return base.Channel.AddRootDriverProps(serverId, driverType, properties);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddRootDriverPropsAsync(System.Guid serverId, string driverType, SyteLin.RusGuard.Net.Services.Entities.LPropertyValue[] properties) {
            return base.Channel.AddRootDriverPropsAsync(serverId, driverType, properties);
        }
        
        public System.Guid AddDriverProps(System.Guid parentId, string parentPropertyName, string driverType, SyteLin.RusGuard.Net.Services.Entities.LPropertyValue[] properties) {
            return base.Channel.AddDriverProps(parentId, parentPropertyName, driverType, properties);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddDriverPropsAsync(System.Guid parentId, string parentPropertyName, string driverType, SyteLin.RusGuard.Net.Services.Entities.LPropertyValue[] properties) {
            return base.Channel.AddDriverPropsAsync(parentId, parentPropertyName, driverType, properties);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.LDriverFullInfo RemoveDriver(System.Guid driverId, bool isProcessing, bool isProcessingAccessPoint) {
            return base.Channel.RemoveDriver(driverId, isProcessing, isProcessingAccessPoint);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.LDriverFullInfo> RemoveDriverAsync(System.Guid driverId, bool isProcessing, bool isProcessingAccessPoint) {
            return base.Channel.RemoveDriverAsync(driverId, isProcessing, isProcessingAccessPoint);
        }
        
        public void AddNetworkToSubnetworkLink(System.Guid parentId, System.Guid childId) {
            base.Channel.AddNetworkToSubnetworkLink(parentId, childId);
        }
        
        public System.Threading.Tasks.Task AddNetworkToSubnetworkLinkAsync(System.Guid parentId, System.Guid childId) {
            return base.Channel.AddNetworkToSubnetworkLinkAsync(parentId, childId);
        }
        
        public void RemoveNetworkToSubnetworkLink(System.Guid parentId, System.Guid childId) {
            base.Channel.RemoveNetworkToSubnetworkLink(parentId, childId);
        }
        
        public System.Threading.Tasks.Task RemoveNetworkToSubnetworkLinkAsync(System.Guid parentId, System.Guid childId) {
            return base.Channel.RemoveNetworkToSubnetworkLinkAsync(parentId, childId);
        }
        
        public void SetProperty(SyteLin.RusGuard.DAL.Entities.Entity.ResourceType resourceType, System.Guid resourceId, string propertyName, string propertyValue) {
            base.Channel.SetProperty(resourceType, resourceId, propertyName, propertyValue);
        }
        
        public System.Threading.Tasks.Task SetPropertyAsync(SyteLin.RusGuard.DAL.Entities.Entity.ResourceType resourceType, System.Guid resourceId, string propertyName, string propertyValue) {
            return base.Channel.SetPropertyAsync(resourceType, resourceId, propertyName, propertyValue);
        }
        
        public void SetPropertyValues(SyteLin.RusGuard.Net.Services.Entities.LResourcePropertyValues[] resources) {
            base.Channel.SetPropertyValues(resources);
        }
        
        public System.Threading.Tasks.Task SetPropertyValuesAsync(SyteLin.RusGuard.Net.Services.Entities.LResourcePropertyValues[] resources) {
            return base.Channel.SetPropertyValuesAsync(resources);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.Security.LUser AddUser(string login, string passsword, string fullName, string description) {
            return base.Channel.AddUser(login, passsword, fullName, description);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.Security.LUser> AddUserAsync(string login, string passsword, string fullName, string description) {
            return base.Channel.AddUserAsync(login, passsword, fullName, description);
        }
        
        public void SaveUser(System.Guid id, string login, string password, string fullName, string description, bool changePasswordRequired) {
            base.Channel.SaveUser(id, login, password, fullName, description, changePasswordRequired);
        }
        
        public System.Threading.Tasks.Task SaveUserAsync(System.Guid id, string login, string password, string fullName, string description, bool changePasswordRequired) {
            return base.Channel.SaveUserAsync(id, login, password, fullName, description, changePasswordRequired);
        }
        
        public void RemoveUser(System.Guid id) {
            base.Channel.RemoveUser(id);
        }
        
        public System.Threading.Tasks.Task RemoveUserAsync(System.Guid id) {
            return base.Channel.RemoveUserAsync(id);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.Security.LUserGroup AddUserGroup(string name, string description) {
            return base.Channel.AddUserGroup(name, description);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.Security.LUserGroup> AddUserGroupAsync(string name, string description) {
            return base.Channel.AddUserGroupAsync(name, description);
        }
        
        public void SaveUserGroup(System.Guid id, string name, string description) {
            base.Channel.SaveUserGroup(id, name, description);
        }
        
        public System.Threading.Tasks.Task SaveUserGroupAsync(System.Guid id, string name, string description) {
            return base.Channel.SaveUserGroupAsync(id, name, description);
        }
        
        public void RemoveUserGroup(System.Guid id) {
            base.Channel.RemoveUserGroup(id);
        }
        
        public System.Threading.Tasks.Task RemoveUserGroupAsync(System.Guid id) {
            return base.Channel.RemoveUserGroupAsync(id);
        }
        
        public void AddUsersToUserGroup(System.Guid userGroupID, System.Guid[] userIDs) {
            base.Channel.AddUsersToUserGroup(userGroupID, userIDs);
        }
        
        public System.Threading.Tasks.Task AddUsersToUserGroupAsync(System.Guid userGroupID, System.Guid[] userIDs) {
            return base.Channel.AddUsersToUserGroupAsync(userGroupID, userIDs);
        }
        
        public void RemoveUsersFromUserGroup(System.Guid userGroupID, System.Guid[] userIDs) {
            base.Channel.RemoveUsersFromUserGroup(userGroupID, userIDs);
        }
        
        public System.Threading.Tasks.Task RemoveUsersFromUserGroupAsync(System.Guid userGroupID, System.Guid[] userIDs) {
            return base.Channel.RemoveUsersFromUserGroupAsync(userGroupID, userIDs);
        }
        
        public void AddUserGroupsToUser(System.Guid userID, System.Guid[] userGroupIDs) {
            base.Channel.AddUserGroupsToUser(userID, userGroupIDs);
        }
        
        public System.Threading.Tasks.Task AddUserGroupsToUserAsync(System.Guid userID, System.Guid[] userGroupIDs) {
            return base.Channel.AddUserGroupsToUserAsync(userID, userGroupIDs);
        }
        
        public void RemoveUserGroupsFromUser(System.Guid userID, System.Guid[] userGroupIDs) {
            base.Channel.RemoveUserGroupsFromUser(userID, userGroupIDs);
        }
        
        public System.Threading.Tasks.Task RemoveUserGroupsFromUserAsync(System.Guid userID, System.Guid[] userGroupIDs) {
            return base.Channel.RemoveUserGroupsFromUserAsync(userID, userGroupIDs);
        }
        
        public System.Guid AddClaim(System.Guid userGroupId, SyteLin.RusGuard.DAL.Entities.Entity.Security.ClaimSaveData data) {
            return base.Channel.AddClaim(userGroupId, data);
        }
        
        public System.Threading.Tasks.Task<System.Guid> AddClaimAsync(System.Guid userGroupId, SyteLin.RusGuard.DAL.Entities.Entity.Security.ClaimSaveData data) {
            return base.Channel.AddClaimAsync(userGroupId, data);
        }
        
        public void RemoveClaim(System.Guid claimId) {
            base.Channel.RemoveClaim(claimId);
        }
        
        public System.Threading.Tasks.Task RemoveClaimAsync(System.Guid claimId) {
            return base.Channel.RemoveClaimAsync(claimId);
        }
        
        public void RemoveAcsSchedule(System.Guid id) {
            base.Channel.RemoveAcsSchedule(id);
        }
        
        public System.Threading.Tasks.Task RemoveAcsScheduleAsync(System.Guid id) {
            return base.Channel.RemoveAcsScheduleAsync(id);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule AddAcsDaySchedule(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals) {
            return base.Channel.AddAcsDaySchedule(name, comment, dayIntervals);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule> AddAcsDayScheduleAsync(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals) {
            return base.Channel.AddAcsDayScheduleAsync(name, comment, dayIntervals);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule AddAcsDayScheduleForOwner(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsScheduleOwnerType owner) {
            return base.Channel.AddAcsDayScheduleForOwner(name, comment, dayIntervals, owner);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule> AddAcsDayScheduleForOwnerAsync(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsScheduleOwnerType owner) {
            return base.Channel.AddAcsDayScheduleForOwnerAsync(name, comment, dayIntervals, owner);
        }
        
        public void SaveAcsDaySchedule(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals) {
            base.Channel.SaveAcsDaySchedule(id, name, comment, dayIntervals);
        }
        
        public System.Threading.Tasks.Task SaveAcsDayScheduleAsync(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals) {
            return base.Channel.SaveAcsDayScheduleAsync(id, name, comment, dayIntervals);
        }
        
        public void SaveAcsDayScheduleForOwner(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsScheduleOwnerType owner) {
            base.Channel.SaveAcsDayScheduleForOwner(id, name, comment, dayIntervals, owner);
        }
        
        public System.Threading.Tasks.Task SaveAcsDayScheduleForOwnerAsync(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsScheduleOwnerType owner) {
            return base.Channel.SaveAcsDayScheduleForOwnerAsync(id, name, comment, dayIntervals, owner);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsMultiDaySchedule AddAcsMultiDaySchedule(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals[] dayIntervals) {
            return base.Channel.AddAcsMultiDaySchedule(name, comment, dayIntervals);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsMultiDaySchedule> AddAcsMultiDayScheduleAsync(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals[] dayIntervals) {
            return base.Channel.AddAcsMultiDayScheduleAsync(name, comment, dayIntervals);
        }
        
        public void SaveAcsMultiDaySchedule(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals[] dayIntervals) {
            base.Channel.SaveAcsMultiDaySchedule(id, name, comment, dayIntervals);
        }
        
        public System.Threading.Tasks.Task SaveAcsMultiDayScheduleAsync(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals[] dayIntervals) {
            return base.Channel.SaveAcsMultiDayScheduleAsync(id, name, comment, dayIntervals);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWeekScheduleFull AddAcsWeekSchedule(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWeekSlim[] weeks) {
            return base.Channel.AddAcsWeekSchedule(name, comment, weeks);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWeekScheduleFull> AddAcsWeekScheduleAsync(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWeekSlim[] weeks) {
            return base.Channel.AddAcsWeekScheduleAsync(name, comment, weeks);
        }
        
        public void SaveAcsWeekSchedule(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWeekSlim[] weeks) {
            base.Channel.SaveAcsWeekSchedule(id, name, comment, weeks);
        }
        
        public System.Threading.Tasks.Task SaveAcsWeekScheduleAsync(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWeekSlim[] weeks) {
            return base.Channel.SaveAcsWeekScheduleAsync(id, name, comment, weeks);
        }
        
        public void RemoveAcsDay(System.Guid id) {
            base.Channel.RemoveAcsDay(id);
        }
        
        public System.Threading.Tasks.Task RemoveAcsDayAsync(System.Guid id) {
            return base.Channel.RemoveAcsDayAsync(id);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsCustomDay AddAcsCustomDay(string name, System.DateTime date, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsCustomizableDayType dayType) {
            return base.Channel.AddAcsCustomDay(name, date, dayType);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsCustomDay> AddAcsCustomDayAsync(string name, System.DateTime date, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsCustomizableDayType dayType) {
            return base.Channel.AddAcsCustomDayAsync(name, date, dayType);
        }
        
        public void SaveAcsCustomDay(System.Guid id, string name, System.DateTime date, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsCustomizableDayType dayType) {
            base.Channel.SaveAcsCustomDay(id, name, date, dayType);
        }
        
        public System.Threading.Tasks.Task SaveAcsCustomDayAsync(System.Guid id, string name, System.DateTime date, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsCustomizableDayType dayType) {
            return base.Channel.SaveAcsCustomDayAsync(id, name, date, dayType);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWorkDayWithTransfer AddAcsWorkDayWithTransfer(string name, System.DateTime date, System.DateTime transferedDate) {
            return base.Channel.AddAcsWorkDayWithTransfer(name, date, transferedDate);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWorkDayWithTransfer> AddAcsWorkDayWithTransferAsync(string name, System.DateTime date, System.DateTime transferedDate) {
            return base.Channel.AddAcsWorkDayWithTransferAsync(name, date, transferedDate);
        }
        
        public void SaveAcsWorkDayWithTransfer(System.Guid id, string name, System.DateTime date, System.DateTime transferedDate) {
            base.Channel.SaveAcsWorkDayWithTransfer(id, name, date, transferedDate);
        }
        
        public System.Threading.Tasks.Task SaveAcsWorkDayWithTransferAsync(System.Guid id, string name, System.DateTime date, System.DateTime transferedDate) {
            return base.Channel.SaveAcsWorkDayWithTransferAsync(id, name, date, transferedDate);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.LEmployeePositionInfo AddEmployeePosition(string name, string description, string code) {
            return base.Channel.AddEmployeePosition(name, description, code);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.LEmployeePositionInfo> AddEmployeePositionAsync(string name, string description, string code) {
            return base.Channel.AddEmployeePositionAsync(name, description, code);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.LEmployeePositionInfo AddEmployeePositionForIncident(string name, string description, string code) {
            return base.Channel.AddEmployeePositionForIncident(name, description, code);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.LEmployeePositionInfo> AddEmployeePositionForIncidentAsync(string name, string description, string code) {
            return base.Channel.AddEmployeePositionForIncidentAsync(name, description, code);
        }
        
        public void SaveEmployeePosition(System.Guid id, string name, string description, string code) {
            base.Channel.SaveEmployeePosition(id, name, description, code);
        }
        
        public System.Threading.Tasks.Task SaveEmployeePositionAsync(System.Guid id, string name, string description, string code) {
            return base.Channel.SaveEmployeePositionAsync(id, name, description, code);
        }
        
        public void SaveEmployeePositionForIncident(System.Guid id, string name, string description, string code) {
            base.Channel.SaveEmployeePositionForIncident(id, name, description, code);
        }
        
        public System.Threading.Tasks.Task SaveEmployeePositionForIncidentAsync(System.Guid id, string name, string description, string code) {
            return base.Channel.SaveEmployeePositionForIncidentAsync(id, name, description, code);
        }
        
        public void RemoveEmployeePosition(System.Guid id) {
            base.Channel.RemoveEmployeePosition(id);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeePositionAsync(System.Guid id) {
            return base.Channel.RemoveEmployeePositionAsync(id);
        }
        
        public void RemoveEmployeePositionForIncident(System.Guid id) {
            base.Channel.RemoveEmployeePositionForIncident(id);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeePositionForIncidentAsync(System.Guid id) {
            return base.Channel.RemoveEmployeePositionForIncidentAsync(id);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentTemplateInfo AddIncidentTemplate(SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentTemplateSaveData info) {
            return base.Channel.AddIncidentTemplate(info);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentTemplateInfo> AddIncidentTemplateAsync(SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentTemplateSaveData info) {
            return base.Channel.AddIncidentTemplateAsync(info);
        }
        
        public void SaveIncidentTemplate(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentTemplateSaveData info) {
            base.Channel.SaveIncidentTemplate(id, info);
        }
        
        public System.Threading.Tasks.Task SaveIncidentTemplateAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentTemplateSaveData info) {
            return base.Channel.SaveIncidentTemplateAsync(id, info);
        }
        
        public void RemoveIncidentTemplate(System.Guid[] ids) {
            base.Channel.RemoveIncidentTemplate(ids);
        }
        
        public System.Threading.Tasks.Task RemoveIncidentTemplateAsync(System.Guid[] ids) {
            return base.Channel.RemoveIncidentTemplateAsync(ids);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentElementFullInfo AddIncident(SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentSaveInfo info) {
            return base.Channel.AddIncident(info);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentElementFullInfo> AddIncidentAsync(SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentSaveInfo info) {
            return base.Channel.AddIncidentAsync(info);
        }
        
        public void SaveIncident(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentSaveInfo info) {
            base.Channel.SaveIncident(id, info);
        }
        
        public System.Threading.Tasks.Task SaveIncidentAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.IncidentSaveInfo info) {
            return base.Channel.SaveIncidentAsync(id, info);
        }
        
        public void RemoveIncidents(System.Guid[] ids) {
            base.Channel.RemoveIncidents(ids);
        }
        
        public System.Threading.Tasks.Task RemoveIncidentsAsync(System.Guid[] ids) {
            return base.Channel.RemoveIncidentsAsync(ids);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryElementInfo AddDictionaryElement(SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryElementSaveInfo info, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryType type) {
            return base.Channel.AddDictionaryElement(info, type);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryElementInfo> AddDictionaryElementAsync(SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryElementSaveInfo info, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryType type) {
            return base.Channel.AddDictionaryElementAsync(info, type);
        }
        
        public void SaveDictionaryElement(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryElementSaveInfo info, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryType type) {
            base.Channel.SaveDictionaryElement(id, info, type);
        }
        
        public System.Threading.Tasks.Task SaveDictionaryElementAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryElementSaveInfo info, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryType type) {
            return base.Channel.SaveDictionaryElementAsync(id, info, type);
        }
        
        public void RemoveDectionaryElement(System.Guid[] id, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryType type, bool isIgnoreIncidentRigths) {
            base.Channel.RemoveDectionaryElement(id, type, isIgnoreIncidentRigths);
        }
        
        public System.Threading.Tasks.Task RemoveDectionaryElementAsync(System.Guid[] id, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.DictionaryType type, bool isIgnoreIncidentRigths) {
            return base.Channel.RemoveDectionaryElementAsync(id, type, isIgnoreIncidentRigths);
        }
        
        public void SetOrganization2EmployeeChain(System.Guid employeeId, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.Employee2OrganizationAssignment[] organizationAssignments) {
            base.Channel.SetOrganization2EmployeeChain(employeeId, organizationAssignments);
        }
        
        public System.Threading.Tasks.Task SetOrganization2EmployeeChainAsync(System.Guid employeeId, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.Employee2OrganizationAssignment[] organizationAssignments) {
            return base.Channel.SetOrganization2EmployeeChainAsync(employeeId, organizationAssignments);
        }
        
        public void SetOrganization2VehicleChain(System.Guid vehicleID, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.Employee2OrganizationAssignment[] organizationAssignments) {
            base.Channel.SetOrganization2VehicleChain(vehicleID, organizationAssignments);
        }
        
        public System.Threading.Tasks.Task SetOrganization2VehicleChainAsync(System.Guid vehicleID, SyteLin.RusGuard.DAL.Entities.Entity.IncidentDictionaries.Employee2OrganizationAssignment[] organizationAssignments) {
            return base.Channel.SetOrganization2VehicleChainAsync(vehicleID, organizationAssignments);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.CardType.CardTypeInfo AddCardType(string name, string description) {
            return base.Channel.AddCardType(name, description);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.CardType.CardTypeInfo> AddCardTypeAsync(string name, string description) {
            return base.Channel.AddCardTypeAsync(name, description);
        }
        
        public void SaveCardType(System.Guid id, string name, string description) {
            base.Channel.SaveCardType(id, name, description);
        }
        
        public System.Threading.Tasks.Task SaveCardTypeAsync(System.Guid id, string name, string description) {
            return base.Channel.SaveCardTypeAsync(id, name, description);
        }
        
        public void RemoveCardType(System.Guid id, bool force) {
            base.Channel.RemoveCardType(id, force);
        }
        
        public System.Threading.Tasks.Task RemoveCardTypeAsync(System.Guid id, bool force) {
            return base.Channel.RemoveCardTypeAsync(id, force);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.Mifare.MifareProfileInfo AddMifareProfile(SyteLin.RusGuard.DAL.Entities.Entity.Mifare.MifareProfileSaveData data, System.Guid[] tagIDs) {
            return base.Channel.AddMifareProfile(data, tagIDs);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.Mifare.MifareProfileInfo> AddMifareProfileAsync(SyteLin.RusGuard.DAL.Entities.Entity.Mifare.MifareProfileSaveData data, System.Guid[] tagIDs) {
            return base.Channel.AddMifareProfileAsync(data, tagIDs);
        }
        
        public void RemoveMifareProfile(System.Guid id) {
            base.Channel.RemoveMifareProfile(id);
        }
        
        public System.Threading.Tasks.Task RemoveMifareProfileAsync(System.Guid id) {
            return base.Channel.RemoveMifareProfileAsync(id);
        }
        
        public System.Guid[] SaveMifareProfile(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Mifare.MifareProfileFullSaveData data, System.Guid connectionId, System.Guid[] tagIDs) {
            return base.Channel.SaveMifareProfile(id, data, connectionId, tagIDs);
        }
        
        public System.Threading.Tasks.Task<System.Guid[]> SaveMifareProfileAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Mifare.MifareProfileFullSaveData data, System.Guid connectionId, System.Guid[] tagIDs) {
            return base.Channel.SaveMifareProfileAsync(id, data, connectionId, tagIDs);
        }
        
        public void SetUidsKeys(SyteLin.RusGuard.DAL.Entities.Entity.Mifare.UidKeyInfo[] data) {
            base.Channel.SetUidsKeys(data);
        }
        
        public System.Threading.Tasks.Task SetUidsKeysAsync(SyteLin.RusGuard.DAL.Entities.Entity.Mifare.UidKeyInfo[] data) {
            return base.Channel.SetUidsKeysAsync(data);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeGroup AddAcsEmployeeGroup(System.Nullable<System.Guid> parentId, string name, string comment, System.Guid[] tagIDs, bool isGuestGroup, string groupCode) {
            return base.Channel.AddAcsEmployeeGroup(parentId, name, comment, tagIDs, isGuestGroup, groupCode);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeGroup> AddAcsEmployeeGroupAsync(System.Nullable<System.Guid> parentId, string name, string comment, System.Guid[] tagIDs, bool isGuestGroup, string groupCode) {
            return base.Channel.AddAcsEmployeeGroupAsync(parentId, name, comment, tagIDs, isGuestGroup, groupCode);
        }
        
        public void SaveAcsEmployeeGroup(System.Guid id, string name, string comment, System.Guid[] tagIDs, bool isGuestGroup, string groupCode) {
            base.Channel.SaveAcsEmployeeGroup(id, name, comment, tagIDs, isGuestGroup, groupCode);
        }
        
        public System.Threading.Tasks.Task SaveAcsEmployeeGroupAsync(System.Guid id, string name, string comment, System.Guid[] tagIDs, bool isGuestGroup, string groupCode) {
            return base.Channel.SaveAcsEmployeeGroupAsync(id, name, comment, tagIDs, isGuestGroup, groupCode);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeGroup AddAcsEmployeeGroupWithGroupType(System.Nullable<System.Guid> parentId, string name, string comment, System.Guid[] tagIDs, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeeGroupType isGuestGroup, string groupCode) {
            return base.Channel.AddAcsEmployeeGroupWithGroupType(parentId, name, comment, tagIDs, isGuestGroup, groupCode);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeGroup> AddAcsEmployeeGroupWithGroupTypeAsync(System.Nullable<System.Guid> parentId, string name, string comment, System.Guid[] tagIDs, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeeGroupType isGuestGroup, string groupCode) {
            return base.Channel.AddAcsEmployeeGroupWithGroupTypeAsync(parentId, name, comment, tagIDs, isGuestGroup, groupCode);
        }
        
        public void SaveAcsEmployeeGroupWithGroupType(System.Guid id, string name, string comment, System.Guid[] tagIDs, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeeGroupType isGuestGroup, string groupCode) {
            base.Channel.SaveAcsEmployeeGroupWithGroupType(id, name, comment, tagIDs, isGuestGroup, groupCode);
        }
        
        public System.Threading.Tasks.Task SaveAcsEmployeeGroupWithGroupTypeAsync(System.Guid id, string name, string comment, System.Guid[] tagIDs, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeeGroupType isGuestGroup, string groupCode) {
            return base.Channel.SaveAcsEmployeeGroupWithGroupTypeAsync(id, name, comment, tagIDs, isGuestGroup, groupCode);
        }
        
        public void RemoveAcsEmployeeGroup(System.Guid id) {
            base.Channel.RemoveAcsEmployeeGroup(id);
        }
        
        public System.Threading.Tasks.Task RemoveAcsEmployeeGroupAsync(System.Guid id) {
            return base.Channel.RemoveAcsEmployeeGroupAsync(id);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSlim AddAcsEmployee(System.Guid employeeGroupID, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSaveData data) {
            return base.Channel.AddAcsEmployee(employeeGroupID, data);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSlim> AddAcsEmployeeAsync(System.Guid employeeGroupID, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSaveData data) {
            return base.Channel.AddAcsEmployeeAsync(employeeGroupID, data);
        }
        
        public void MoveEmployeesToGroup(System.Guid groupId, System.Guid[] employeesIDs) {
            base.Channel.MoveEmployeesToGroup(groupId, employeesIDs);
        }
        
        public System.Threading.Tasks.Task MoveEmployeesToGroupAsync(System.Guid groupId, System.Guid[] employeesIDs) {
            return base.Channel.MoveEmployeesToGroupAsync(groupId, employeesIDs);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeesData GetFilteredEmployees(string searchString, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeesSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder) {
            return base.Channel.GetFilteredEmployees(searchString, pageNumber, pageSize, sortedColumn, sortOrder);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeesData> GetFilteredEmployeesAsync(string searchString, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeesSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder) {
            return base.Channel.GetFilteredEmployeesAsync(searchString, pageNumber, pageSize, sortedColumn, sortOrder);
        }
        
        public void SaveAcsEmployee(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSaveData data) {
            base.Channel.SaveAcsEmployee(id, data);
        }
        
        public System.Threading.Tasks.Task SaveAcsEmployeeAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSaveData data) {
            return base.Channel.SaveAcsEmployeeAsync(id, data);
        }
        
        public void SaveAcsEmployeesDocuments(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeDocumentsSaveData data, bool partOfCreateOperation) {
            base.Channel.SaveAcsEmployeesDocuments(id, data, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SaveAcsEmployeesDocumentsAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeDocumentsSaveData data, bool partOfCreateOperation) {
            return base.Channel.SaveAcsEmployeesDocumentsAsync(id, data, partOfCreateOperation);
        }
        
        public void SetEmployeeFaces(System.Guid employeeId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeFaceVectorSaveData[] data) {
            base.Channel.SetEmployeeFaces(employeeId, data);
        }
        
        public System.Threading.Tasks.Task SetEmployeeFacesAsync(System.Guid employeeId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeFaceVectorSaveData[] data) {
            return base.Channel.SetEmployeeFacesAsync(employeeId, data);
        }
        
        public void LockAcsEmployee(System.Guid[] ids, bool isLocked) {
            base.Channel.LockAcsEmployee(ids, isLocked);
        }
        
        public System.Threading.Tasks.Task LockAcsEmployeeAsync(System.Guid[] ids, bool isLocked) {
            return base.Channel.LockAcsEmployeeAsync(ids, isLocked);
        }
        
        public void RemoveAcsEmployee(System.Guid id) {
            base.Channel.RemoveAcsEmployee(id);
        }
        
        public System.Threading.Tasks.Task RemoveAcsEmployeeAsync(System.Guid id) {
            return base.Channel.RemoveAcsEmployeeAsync(id);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSchedule AddEmployeeSchedule(System.Guid employeeId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeScheduleSaveData saveData, bool partOfCreateOperation) {
            return base.Channel.AddEmployeeSchedule(employeeId, saveData, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSchedule> AddEmployeeScheduleAsync(System.Guid employeeId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeScheduleSaveData saveData, bool partOfCreateOperation) {
            return base.Channel.AddEmployeeScheduleAsync(employeeId, saveData, partOfCreateOperation);
        }
        
        public void SaveEmployeeSchedule(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeScheduleSaveData data, bool partOfCreateOperation) {
            base.Channel.SaveEmployeeSchedule(id, data, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SaveEmployeeScheduleAsync(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeScheduleSaveData data, bool partOfCreateOperation) {
            return base.Channel.SaveEmployeeScheduleAsync(id, data, partOfCreateOperation);
        }
        
        public void RemoveEmployeeSchedule(System.Guid[] ids, bool partOfCreateOperation) {
            base.Channel.RemoveEmployeeSchedule(ids, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task RemoveEmployeeScheduleAsync(System.Guid[] ids, bool partOfCreateOperation) {
            return base.Channel.RemoveEmployeeScheduleAsync(ids, partOfCreateOperation);
        }
        
        public void SetAcsEmployeePhoto(System.Guid employeeId, int photoNumber, byte[] data, bool partOfCreateOperation) {
            base.Channel.SetAcsEmployeePhoto(employeeId, photoNumber, data, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SetAcsEmployeePhotoAsync(System.Guid employeeId, int photoNumber, byte[] data, bool partOfCreateOperation) {
            return base.Channel.SetAcsEmployeePhotoAsync(employeeId, photoNumber, data, partOfCreateOperation);
        }
        
        public void SetAcsEmployeePhotoByType(System.Guid employeeId, int photoNumber, byte[] data, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeeImageType imageType, bool partOfCreateOperation) {
            base.Channel.SetAcsEmployeePhotoByType(employeeId, photoNumber, data, imageType, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task SetAcsEmployeePhotoByTypeAsync(System.Guid employeeId, int photoNumber, byte[] data, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeeImageType imageType, bool partOfCreateOperation) {
            return base.Channel.SetAcsEmployeePhotoByTypeAsync(employeeId, photoNumber, data, imageType, partOfCreateOperation);
        }
        
        public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeyInfo AssignAcsKeyForEmployee(System.Guid employeeId, int indexNumber, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeySaveData keyData, bool partOfCreateOperation) {
            return base.Channel.AssignAcsKeyForEmployee(employeeId, indexNumber, keyData, partOfCreateOperation);
        }
        
        public System.Threading.Tasks.Task<SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeyInfo> AssignAcsKeyForEmployeeAsync(System.Guid employeeId, int indexNumber, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeySaveData keyData, bool partOfCreateOperation) {
            return base.Channel.AssignAcsKeyForEmployeeAsync(employeeId, indexNumber, keyData, partOfCreateOperation);
        }
        
        public void ReindexKeys(System.Guid employeeId) {
            base.Channel.ReindexKeys(employeeId);
        }
        
        public System.Threading.Tasks.Task ReindexKeysAsync(System.Guid employeeId) {
            return base.Channel.ReindexKeysAsync(employeeId);
        }
        
        public void UpdateAcsKeyEndTime(System.Guid employeeId, long data, int indexNumber, System.Nullable<System.DateTime> endDate) {
            base.Channel.UpdateAcsKeyEndTime(employeeId, data, indexNumber, endDate);
        }
        
        public System.Threading.Tasks.Task UpdateAcsKeyEndTimeAsync(System.Guid employeeId, long data, int indexNumber, System.Nullable<System.DateTime> endDate) {
            return base.Channel.UpdateAcsKeyEndTimeAsync(employeeId, data, indexNumber, endDate);
        }
    }
}
#pragma warning restore 1591
