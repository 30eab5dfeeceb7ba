/*
 * Forwards calls over a WCF client channel to a remote service, covering several groups of data:
 * MELREMEX lists, maps and map images, workplace module settings, visitor counts, UID keys,
 * profiles, screen layouts and cells, camera drivers and email addresses. Most operations come in
 * four forms. An explicit interface member takes the request wrapper and hands it straight to
 * base.Channel, and public synchronous and task-based overloads take plain arguments, copy them
 * into a new request object and route it back through that interface member. Most synchronous
 * overloads unwrap the result field from the response, while the task-based ones return the
 * response wrapper untouched. The only shared state is the channel owned by ClientBase, so every
 * call depends on that channel's open or faulted state.
 */
namespace CalraTec {
    using SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX;
    using SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation;
    public partial class LNetworkServiceClient : System.ServiceModel.ClientBase<ILNetworkService>, ILNetworkService {
        
        /// <summary>
        /// Sends an empty request object because the operation takes no arguments, then blocks
        /// until the reply arrives. It returns only the GetMELREMEX_IIDKsResult array and drops the
        /// wrapper. Nothing here catches anything, so channel or service failures reach the caller
        /// as exceptions rather than as an empty array.
        /// </summary>
        public MELREMEX_IIDK_SlimInfo[] GetMELREMEX_IIDKs() {
            // A new request object is built on every call and is local to it, so concurrent
            // callers on the same client never share or mutate one message instance.
            GetMELREMEX_IIDKsRequest inValue = new GetMELREMEX_IIDKsRequest();
            // The cast to ILNetworkService is required because the request-taking overload is an
            // explicit interface implementation, which C# only exposes through the interface type.
            // Without the cast the call would not compile, because no public overload accepts a
            // request object.
            return ((ILNetworkService)(this)).GetMELREMEX_IIDKs(inValue).GetMELREMEX_IIDKsResult;
        }
        
        /// <summary>
        /// EditorBrowsableState.Advanced hides this wrapper-level member from default completion
        /// lists in editors that honor the attribute, which steers callers toward the
        /// plain-argument overloads. It changes nothing at runtime or in the service contract.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMELREMEX_IIDKsResponse> ILNetworkService.GetMELREMEX_IIDKsAsync(GetMELREMEX_IIDKsRequest request) {
            // base.Channel is the proxy that ClientBase builds for ILNetworkService. The first
            // call through it opens the underlying channel if needed. Once that channel faults,
            // this call and every later call on the same client instance throw until a new client
            // is created.
            return base.Channel.GetMELREMEX_IIDKsAsync(request);
        }
        
        /// <summary>
        /// Unlike the synchronous overload, this returns the response wrapper rather than the
        /// unwrapped array. Awaiting callers must read GetMELREMEX_IIDKsResult themselves, so changing
        /// either overload's return shape breaks callers of the other.
        /// </summary>
        public System.Threading.Tasks.Task<GetMELREMEX_IIDKsResponse> GetMELREMEX_IIDKsAsync() {
            // The request carries no fields, so every call sends an identical message and any
            // variation in the result comes from server state alone.
            GetMELREMEX_IIDKsRequest inValue = new GetMELREMEX_IIDKsRequest();
            // The channel's task is returned without await, so no async state machine is added
            // here. The caller sees completion and faults exactly as the channel's task reports
            // them.
            return ((ILNetworkService)(this)).GetMELREMEX_IIDKsAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetMELREMEX_RecognitionResponse ILNetworkService.GetMELREMEX_Recognition(GetMELREMEX_RecognitionRequest request) {
            // Passes the caller's request through unchanged, so whatever fields the caller set, or
            // left at their defaults, are exactly what the service receives.
            return base.Channel.GetMELREMEX_Recognition(request);
        }
        
        /// <summary>
        /// This follows the same pattern as GetMELREMEX_IIDKs: an empty request goes out and the result
        /// array comes from the response wrapper.
        /// </summary>
        public MELREMEX_Recognition_SlimInfo[] GetMELREMEX_Recognition() {
            GetMELREMEX_RecognitionRequest inValue = new GetMELREMEX_RecognitionRequest();
            // Whether the array comes back null or empty is decided by the service; this line
            // hands GetMELREMEX_RecognitionResult back as received without substituting a default.
            return ((ILNetworkService)(this)).GetMELREMEX_Recognition(inValue).GetMELREMEX_RecognitionResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMELREMEX_RecognitionResponse> ILNetworkService.GetMELREMEX_RecognitionAsync(GetMELREMEX_RecognitionRequest request) {
            // The public GetMELREMEX_RecognitionAsync overload forwards to this member, so
            // changing its request or response type changes both entry points at once.
            return base.Channel.GetMELREMEX_RecognitionAsync(request);
        }
        
        /// <summary>
        /// Returns the wrapper rather than the array. After awaiting, callers read
        /// GetMELREMEX_RecognitionResult, the same field the synchronous overload reads for them.
        /// </summary>
        public System.Threading.Tasks.Task<GetMELREMEX_RecognitionResponse> GetMELREMEX_RecognitionAsync() {
            GetMELREMEX_RecognitionRequest inValue = new GetMELREMEX_RecognitionRequest();
            return ((ILNetworkService)(this)).GetMELREMEX_RecognitionAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetMELREMEX_DriversResponse ILNetworkService.GetMELREMEX_Drivers(GetMELREMEX_DriversRequest request) {
            return base.Channel.GetMELREMEX_Drivers(request);
        }
        
        /// <summary>
        /// integrationPointId is copied into the request without checks, so null or empty strings
        /// reach the serializer and the service unchanged. The unwrapped MELREMEX_Driver_SlimInfo
        /// array is returned.
        /// </summary>
        public MELREMEX_Driver_SlimInfo[] GetMELREMEX_Drivers(string integrationPointId) {
            GetMELREMEX_DriversRequest inValue = new GetMELREMEX_DriversRequest();
            // This assignment is the only way the argument reaches the server; if it is skipped,
            // the request goes out with the field at its default value.
            inValue.integrationPointId = integrationPointId;
            return ((ILNetworkService)(this)).GetMELREMEX_Drivers(inValue).GetMELREMEX_DriversResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMELREMEX_DriversResponse> ILNetworkService.GetMELREMEX_DriversAsync(GetMELREMEX_DriversRequest request) {
            return base.Channel.GetMELREMEX_DriversAsync(request);
        }
        
        /// <summary>
        /// This returns the whole response wrapper, so callers read GetMELREMEX_DriversResult after
        /// awaiting. The request field name must stay integrationPointId because it is part of the
        /// message contract the server expects.
        /// </summary>
        public System.Threading.Tasks.Task<GetMELREMEX_DriversResponse> GetMELREMEX_DriversAsync(string integrationPointId) {
            GetMELREMEX_DriversRequest inValue = new GetMELREMEX_DriversRequest();
            inValue.integrationPointId = integrationPointId;
            return ((ILNetworkService)(this)).GetMELREMEX_DriversAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetMELREMEX_IIDK_SlavesResponse ILNetworkService.GetMELREMEX_IIDK_Slaves(GetMELREMEX_IIDK_SlavesRequest request) {
            return base.Channel.GetMELREMEX_IIDK_Slaves(request);
        }
        
        /// <summary>
        /// iidkId is the only request field and is placed into it unchanged. The
        /// MELREMEX_Slave_SlimInfo array is unwrapped from GetMELREMEX_IIDK_SlavesResult and
        /// returned as is.
        /// </summary>
        public MELREMEX_Slave_SlimInfo[] GetMELREMEX_IIDK_Slaves(string iidkId) {
            GetMELREMEX_IIDK_SlavesRequest inValue = new GetMELREMEX_IIDK_SlavesRequest();
            inValue.iidkId = iidkId;
            return ((ILNetworkService)(this)).GetMELREMEX_IIDK_Slaves(inValue).GetMELREMEX_IIDK_SlavesResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMELREMEX_IIDK_SlavesResponse> ILNetworkService.GetMELREMEX_IIDK_SlavesAsync(GetMELREMEX_IIDK_SlavesRequest request) {
            return base.Channel.GetMELREMEX_IIDK_SlavesAsync(request);
        }
        
        /// <summary>
        /// Like the other task-based overloads, this builds the same request as its synchronous
        /// twin but leaves reading GetMELREMEX_IIDK_SlavesResult to the caller after the await.
        /// </summary>
        public System.Threading.Tasks.Task<GetMELREMEX_IIDK_SlavesResponse> GetMELREMEX_IIDK_SlavesAsync(string iidkId) {
            GetMELREMEX_IIDK_SlavesRequest inValue = new GetMELREMEX_IIDK_SlavesRequest();
            inValue.iidkId = iidkId;
            return ((ILNetworkService)(this)).GetMELREMEX_IIDK_SlavesAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        Get_MELREMEX_DriverEventsPlaybackResponse ILNetworkService.Get_MELREMEX_DriverEventsPlayback(Get_MELREMEX_DriverEventsPlaybackRequest request) {
            return base.Channel.Get_MELREMEX_DriverEventsPlayback(request);
        }
        
        /// <summary>
        /// driverId is an int, unlike the string identifiers most other lookups here take, so a
        /// caller holding a textual id must convert it first. Zero or negative values are still
        /// sent, because nothing here checks the range.
        /// </summary>
        public MELREMEX_DriverEventPlaybackSlimInfo[] Get_MELREMEX_DriverEventsPlayback(int driverId) {
            Get_MELREMEX_DriverEventsPlaybackRequest inValue = new Get_MELREMEX_DriverEventsPlaybackRequest();
            inValue.driverId = driverId;
            return ((ILNetworkService)(this)).Get_MELREMEX_DriverEventsPlayback(inValue).Get_MELREMEX_DriverEventsPlaybackResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Get_MELREMEX_DriverEventsPlaybackResponse> ILNetworkService.Get_MELREMEX_DriverEventsPlaybackAsync(Get_MELREMEX_DriverEventsPlaybackRequest request) {
            return base.Channel.Get_MELREMEX_DriverEventsPlaybackAsync(request);
        }
        
        /// <summary>
        /// The int is copied into the request the same way as in the synchronous overload. The
        /// awaited wrapper exposes the array as Get_MELREMEX_DriverEventsPlaybackResult.
        /// </summary>
        public System.Threading.Tasks.Task<Get_MELREMEX_DriverEventsPlaybackResponse> Get_MELREMEX_DriverEventsPlaybackAsync(int driverId) {
            Get_MELREMEX_DriverEventsPlaybackRequest inValue = new Get_MELREMEX_DriverEventsPlaybackRequest();
            inValue.driverId = driverId;
            return ((ILNetworkService)(this)).Get_MELREMEX_DriverEventsPlaybackAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAllMapsResponse ILNetworkService.GetAllMaps(GetAllMapsRequest request) {
            return base.Channel.GetAllMaps(request);
        }
        
        /// <summary>
        /// mapsWorkplaceModuleId is the only input and scopes the listing. The MapInfo array is
        /// unwrapped from GetAllMapsResult and returned as received.
        /// </summary>
        public MapInfo[] GetAllMaps(string mapsWorkplaceModuleId) {
            GetAllMapsRequest inValue = new GetAllMapsRequest();
            inValue.mapsWorkplaceModuleId = mapsWorkplaceModuleId;
            return ((ILNetworkService)(this)).GetAllMaps(inValue).GetAllMapsResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAllMapsResponse> ILNetworkService.GetAllMapsAsync(GetAllMapsRequest request) {
            return base.Channel.GetAllMapsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAllMapsResponse> GetAllMapsAsync(string mapsWorkplaceModuleId) {
            GetAllMapsRequest inValue = new GetAllMapsRequest();
            inValue.mapsWorkplaceModuleId = mapsWorkplaceModuleId;
            return ((ILNetworkService)(this)).GetAllMapsAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetMapByIdResponse ILNetworkService.GetMapById(GetMapByIdRequest request) {
            return base.Channel.GetMapById(request);
        }
        
        /// <summary>
        /// Returns a single MapInfo rather than an array. For an id the service does not know, the
        /// caller gets either a null result or an exception from the call, depending on how the
        /// service answers.
        /// </summary>
        public MapInfo GetMapById(string id) {
            GetMapByIdRequest inValue = new GetMapByIdRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetMapById(inValue).GetMapByIdResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMapByIdResponse> ILNetworkService.GetMapByIdAsync(GetMapByIdRequest request) {
            return base.Channel.GetMapByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetMapByIdResponse> GetMapByIdAsync(string id) {
            GetMapByIdRequest inValue = new GetMapByIdRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetMapByIdAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetMapImageResponse ILNetworkService.GetMapImage(GetMapImageRequest request) {
            return base.Channel.GetMapImage(request);
        }
        
        /// <summary>
        /// The image arrives as one byte array in a single message, so the whole image is held in
        /// memory at once. A reply larger than the binding's receive limit makes the call throw
        /// instead of returning partial data.
        /// </summary>
        public byte[] GetMapImage(string id) {
            GetMapImageRequest inValue = new GetMapImageRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetMapImage(inValue).GetMapImageResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMapImageResponse> ILNetworkService.GetMapImageAsync(GetMapImageRequest request) {
            return base.Channel.GetMapImageAsync(request);
        }
        
        /// <summary>
        /// After awaiting, the bytes are in GetMapImageResult on the wrapper. Callers must read
        /// that field themselves, the same way they do for the other task-based overloads.
        /// </summary>
        public System.Threading.Tasks.Task<GetMapImageResponse> GetMapImageAsync(string id) {
            GetMapImageRequest inValue = new GetMapImageRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetMapImageAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsConfiguratorSettingsByWorkplaceModuleResponse ILNetworkService.GetAcsConfiguratorSettingsByWorkplaceModule(GetAcsConfiguratorSettingsByWorkplaceModuleRequest request) {
            return base.Channel.GetAcsConfiguratorSettingsByWorkplaceModule(request);
        }
        
        /// <summary>
        /// The id string goes into the request's id field unchanged, and a single
        /// AcsConfiguratorInfo is unwrapped from the response rather than a list.
        /// </summary>
        public AcsConfiguratorInfo GetAcsConfiguratorSettingsByWorkplaceModule(string id) {
            GetAcsConfiguratorSettingsByWorkplaceModuleRequest inValue = new GetAcsConfiguratorSettingsByWorkplaceModuleRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetAcsConfiguratorSettingsByWorkplaceModule(inValue).GetAcsConfiguratorSettingsByWorkplaceModuleResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsConfiguratorSettingsByWorkplaceModuleResponse> ILNetworkService.GetAcsConfiguratorSettingsByWorkplaceModuleAsync(GetAcsConfiguratorSettingsByWorkplaceModuleRequest request) {
            return base.Channel.GetAcsConfiguratorSettingsByWorkplaceModuleAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsConfiguratorSettingsByWorkplaceModuleResponse> GetAcsConfiguratorSettingsByWorkplaceModuleAsync(string id) {
            GetAcsConfiguratorSettingsByWorkplaceModuleRequest inValue = new GetAcsConfiguratorSettingsByWorkplaceModuleRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetAcsConfiguratorSettingsByWorkplaceModuleAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse ILNetworkService.GetVisitorsScoreboardSettingsByWorkplaceModuleId(GetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest request) {
            return base.Channel.GetVisitorsScoreboardSettingsByWorkplaceModuleId(request);
        }
        
        /// <summary>
        /// This is the read side of SetVisitorsScoreboardSettingsByWorkplaceModuleId. Both take the
        /// same moduleId string, but they use different types for reading and saving:
        /// VisitorsScoreboardWorkplaceModuleInfo here, VisitorsScoreboardWorkplaceModuleSaveData
        /// for the save.
        /// </summary>
        public VisitorsScoreboardWorkplaceModuleInfo GetVisitorsScoreboardSettingsByWorkplaceModuleId(string moduleId) {
            GetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest inValue = new GetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest();
            inValue.moduleId = moduleId;
            return ((ILNetworkService)(this)).GetVisitorsScoreboardSettingsByWorkplaceModuleId(inValue).GetVisitorsScoreboardSettingsByWorkplaceModuleIdResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse> ILNetworkService.GetVisitorsScoreboardSettingsByWorkplaceModuleIdAsync(GetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest request) {
            return base.Channel.GetVisitorsScoreboardSettingsByWorkplaceModuleIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse> GetVisitorsScoreboardSettingsByWorkplaceModuleIdAsync(string moduleId) {
            GetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest inValue = new GetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest();
            inValue.moduleId = moduleId;
            return ((ILNetworkService)(this)).GetVisitorsScoreboardSettingsByWorkplaceModuleIdAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        SetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse ILNetworkService.SetVisitorsScoreboardSettingsByWorkplaceModuleId(SetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest request) {
            return base.Channel.SetVisitorsScoreboardSettingsByWorkplaceModuleId(request);
        }
        
        /// <summary>
        /// Returns void. The response object is dropped, but the call still blocks until the reply
        /// arrives, so a failure on the service side reaches the caller as an exception rather than
        /// passing silently.
        /// </summary>
        public void SetVisitorsScoreboardSettingsByWorkplaceModuleId(string moduleId, VisitorsScoreboardWorkplaceModuleSaveData saveData) {
            SetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest inValue = new SetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest();
            inValue.moduleId = moduleId;
            // moduleId and saveData travel together in one request, so both must be supplied in
            // the same call. A null saveData is passed on without any check here.
            inValue.saveData = saveData;
            ((ILNetworkService)(this)).SetVisitorsScoreboardSettingsByWorkplaceModuleId(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse> ILNetworkService.SetVisitorsScoreboardSettingsByWorkplaceModuleIdAsync(SetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest request) {
            return base.Channel.SetVisitorsScoreboardSettingsByWorkplaceModuleIdAsync(request);
        }
        
        /// <summary>
        /// Unlike the void synchronous overload, this hands back the response task. Awaiting it is
        /// how callers find out whether the save finished or failed.
        /// </summary>
        public System.Threading.Tasks.Task<SetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse> SetVisitorsScoreboardSettingsByWorkplaceModuleIdAsync(string moduleId, VisitorsScoreboardWorkplaceModuleSaveData saveData) {
            SetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest inValue = new SetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest();
            inValue.moduleId = moduleId;
            inValue.saveData = saveData;
            return ((ILNetworkService)(this)).SetVisitorsScoreboardSettingsByWorkplaceModuleIdAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetWorkZoneVisitorsCountResponse ILNetworkService.GetWorkZoneVisitorsCount(GetWorkZoneVisitorsCountRequest request) {
            return base.Channel.GetWorkZoneVisitorsCount(request);
        }
        
        /// <summary>
        /// The request field is spelled workZoneID, with a capital D, unlike the moduleId style
        /// used elsewhere. The method returns one WorkZoneVisitorsCountDTO object rather than a
        /// bare number.
        /// </summary>
        public WorkZoneVisitorsCountDTO GetWorkZoneVisitorsCount(string workZoneID) {
            GetWorkZoneVisitorsCountRequest inValue = new GetWorkZoneVisitorsCountRequest();
            inValue.workZoneID = workZoneID;
            return ((ILNetworkService)(this)).GetWorkZoneVisitorsCount(inValue).GetWorkZoneVisitorsCountResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetWorkZoneVisitorsCountResponse> ILNetworkService.GetWorkZoneVisitorsCountAsync(GetWorkZoneVisitorsCountRequest request) {
            return base.Channel.GetWorkZoneVisitorsCountAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetWorkZoneVisitorsCountResponse> GetWorkZoneVisitorsCountAsync(string workZoneID) {
            GetWorkZoneVisitorsCountRequest inValue = new GetWorkZoneVisitorsCountRequest();
            inValue.workZoneID = workZoneID;
            return ((ILNetworkService)(this)).GetWorkZoneVisitorsCountAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUidsKeysResponse ILNetworkService.GetUidsKeys(GetUidsKeysRequest request) {
            return base.Channel.GetUidsKeys(request);
        }
        
        /// <summary>
        /// Takes no arguments and sends an empty request. The UidKeyInfo array is unwrapped from
        /// GetUidsKeysResult and returned.
        /// </summary>
        public UidKeyInfo[] GetUidsKeys() {
            GetUidsKeysRequest inValue = new GetUidsKeysRequest();
            return ((ILNetworkService)(this)).GetUidsKeys(inValue).GetUidsKeysResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetUidsKeysResponse> ILNetworkService.GetUidsKeysAsync(GetUidsKeysRequest request) {
            return base.Channel.GetUidsKeysAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetUidsKeysResponse> GetUidsKeysAsync() {
            GetUidsKeysRequest inValue = new GetUidsKeysRequest();
            return ((ILNetworkService)(this)).GetUidsKeysAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetKeyByUidResponse ILNetworkService.GetKeyByUid(GetKeyByUidRequest request) {
            return base.Channel.GetKeyByUid(request);
        }
        
        /// <summary>
        /// Looks up a single UidKeyInfo by its uid string, which is copied into the request
        /// unchanged; GetUidsKeys is the list form of the same data.
        /// </summary>
        public UidKeyInfo GetKeyByUid(string uid) {
            GetKeyByUidRequest inValue = new GetKeyByUidRequest();
            inValue.uid = uid;
            return ((ILNetworkService)(this)).GetKeyByUid(inValue).GetKeyByUidResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetKeyByUidResponse> ILNetworkService.GetKeyByUidAsync(GetKeyByUidRequest request) {
            return base.Channel.GetKeyByUidAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetKeyByUidResponse> GetKeyByUidAsync(string uid) {
            GetKeyByUidRequest inValue = new GetKeyByUidRequest();
            inValue.uid = uid;
            return ((ILNetworkService)(this)).GetKeyByUidAsync(inValue);
        }
        
        /// <summary>
        /// Calls the channel directly with no request object, because the contract method takes no
        /// arguments and returns a plain long, so there is no wrapper to build or unwrap. Each call
        /// is a separate round trip and returns whatever value the service produces.
        /// </summary>
        public long GenerateKey() {
            return base.Channel.GenerateKey();
        }
        
        /// <summary>
        /// The awaited value is the long itself, not a response wrapper, unlike the other
        /// task-based overloads in this class.
        /// </summary>
        public System.Threading.Tasks.Task<long> GenerateKeyAsync() {
            return base.Channel.GenerateKeyAsync();
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetMifareProfilesResponse ILNetworkService.GetMifareProfiles(GetMifareProfilesRequest request) {
            return base.Channel.GetMifareProfiles(request);
        }
        
        /// <summary>
        /// filter is a ProfileTypeFilter enum value copied into the request as given. Which
        /// profiles match each value is decided by the service, and the MifareProfileInfo array is
        /// unwrapped from the response.
        /// </summary>
        public MifareProfileInfo[] GetMifareProfiles(ProfileTypeFilter filter) {
            GetMifareProfilesRequest inValue = new GetMifareProfilesRequest();
            inValue.filter = filter;
            return ((ILNetworkService)(this)).GetMifareProfiles(inValue).GetMifareProfilesResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMifareProfilesResponse> ILNetworkService.GetMifareProfilesAsync(GetMifareProfilesRequest request) {
            return base.Channel.GetMifareProfilesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetMifareProfilesResponse> GetMifareProfilesAsync(ProfileTypeFilter filter) {
            GetMifareProfilesRequest inValue = new GetMifareProfilesRequest();
            inValue.filter = filter;
            return ((ILNetworkService)(this)).GetMifareProfilesAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetMifareProfilesFullInfoResponse ILNetworkService.GetMifareProfilesFullInfo(GetMifareProfilesFullInfoRequest request) {
            return base.Channel.GetMifareProfilesFullInfo(request);
        }
        
        /// <summary>
        /// Despite the plural in its name, this returns a single MifareProfileFullInfo for one id.
        /// GetMifareProfiles, by contrast, returns an array of MifareProfileInfo selected by a
        /// ProfileTypeFilter.
        /// </summary>
        public MifareProfileFullInfo GetMifareProfilesFullInfo(string id) {
            GetMifareProfilesFullInfoRequest inValue = new GetMifareProfilesFullInfoRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetMifareProfilesFullInfo(inValue).GetMifareProfilesFullInfoResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMifareProfilesFullInfoResponse> ILNetworkService.GetMifareProfilesFullInfoAsync(GetMifareProfilesFullInfoRequest request) {
            return base.Channel.GetMifareProfilesFullInfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetMifareProfilesFullInfoResponse> GetMifareProfilesFullInfoAsync(string id) {
            GetMifareProfilesFullInfoRequest inValue = new GetMifareProfilesFullInfoRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetMifareProfilesFullInfoAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetScreenLayoutForWorkplaceModuleResponse ILNetworkService.GetScreenLayoutForWorkplaceModule(GetScreenLayoutForWorkplaceModuleRequest request) {
            return base.Channel.GetScreenLayoutForWorkplaceModule(request);
        }
        
        /// <summary>
        /// Fetches the layout for a module by moduleId. The cell-level calls that follow are keyed
        /// by a cellId string instead, so callers need a cell's id, not the module id, to load its
        /// content.
        /// </summary>
        public ScreenLayoutInfo GetScreenLayoutForWorkplaceModule(string moduleId) {
            GetScreenLayoutForWorkplaceModuleRequest inValue = new GetScreenLayoutForWorkplaceModuleRequest();
            inValue.moduleId = moduleId;
            return ((ILNetworkService)(this)).GetScreenLayoutForWorkplaceModule(inValue).GetScreenLayoutForWorkplaceModuleResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetScreenLayoutForWorkplaceModuleResponse> ILNetworkService.GetScreenLayoutForWorkplaceModuleAsync(GetScreenLayoutForWorkplaceModuleRequest request) {
            return base.Channel.GetScreenLayoutForWorkplaceModuleAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetScreenLayoutForWorkplaceModuleResponse> GetScreenLayoutForWorkplaceModuleAsync(string moduleId) {
            GetScreenLayoutForWorkplaceModuleRequest inValue = new GetScreenLayoutForWorkplaceModuleRequest();
            inValue.moduleId = moduleId;
            return ((ILNetworkService)(this)).GetScreenLayoutForWorkplaceModuleAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetScreenCellPhotoIdentificationContentResponse ILNetworkService.GetScreenCellPhotoIdentificationContent(GetScreenCellPhotoIdentificationContentRequest request) {
            return base.Channel.GetScreenCellPhotoIdentificationContent(request);
        }
        
        /// <summary>
        /// The result type is spelled CellContentFotoIdentificationInfo while the method and
        /// request use Photo, so searches for either spelling need both forms. The cellId is copied
        /// into the request unchanged.
        /// </summary>
        public CellContentFotoIdentificationInfo GetScreenCellPhotoIdentificationContent(string cellId) {
            GetScreenCellPhotoIdentificationContentRequest inValue = new GetScreenCellPhotoIdentificationContentRequest();
            inValue.cellId = cellId;
            return ((ILNetworkService)(this)).GetScreenCellPhotoIdentificationContent(inValue).GetScreenCellPhotoIdentificationContentResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetScreenCellPhotoIdentificationContentResponse> ILNetworkService.GetScreenCellPhotoIdentificationContentAsync(GetScreenCellPhotoIdentificationContentRequest request) {
            return base.Channel.GetScreenCellPhotoIdentificationContentAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetScreenCellPhotoIdentificationContentResponse> GetScreenCellPhotoIdentificationContentAsync(string cellId) {
            GetScreenCellPhotoIdentificationContentRequest inValue = new GetScreenCellPhotoIdentificationContentRequest();
            inValue.cellId = cellId;
            return ((ILNetworkService)(this)).GetScreenCellPhotoIdentificationContentAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetScreenCellCameraContentResponse ILNetworkService.GetScreenCellCameraContent(GetScreenCellCameraContentRequest request) {
            return base.Channel.GetScreenCellCameraContent(request);
        }
        
        /// <summary>
        /// Uses the same cellId-only request shape as the photo identification lookup and returns a
        /// CellContentCameraInfo from its own result field.
        /// </summary>
        public CellContentCameraInfo GetScreenCellCameraContent(string cellId) {
            GetScreenCellCameraContentRequest inValue = new GetScreenCellCameraContentRequest();
            inValue.cellId = cellId;
            return ((ILNetworkService)(this)).GetScreenCellCameraContent(inValue).GetScreenCellCameraContentResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetScreenCellCameraContentResponse> ILNetworkService.GetScreenCellCameraContentAsync(GetScreenCellCameraContentRequest request) {
            return base.Channel.GetScreenCellCameraContentAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetScreenCellCameraContentResponse> GetScreenCellCameraContentAsync(string cellId) {
            GetScreenCellCameraContentRequest inValue = new GetScreenCellCameraContentRequest();
            inValue.cellId = cellId;
            return ((ILNetworkService)(this)).GetScreenCellCameraContentAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetIvideonCameraDriversResponse ILNetworkService.GetIvideonCameraDrivers(GetIvideonCameraDriversRequest request) {
            return base.Channel.GetIvideonCameraDrivers(request);
        }
        
        /// <summary>
        /// Takes no arguments; the IvideonCameraDriverInfo array is unwrapped from
        /// GetIvideonCameraDriversResult and returned as received.
        /// </summary>
        public IvideonCameraDriverInfo[] GetIvideonCameraDrivers() {
            GetIvideonCameraDriversRequest inValue = new GetIvideonCameraDriversRequest();
            return ((ILNetworkService)(this)).GetIvideonCameraDrivers(inValue).GetIvideonCameraDriversResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetIvideonCameraDriversResponse> ILNetworkService.GetIvideonCameraDriversAsync(GetIvideonCameraDriversRequest request) {
            return base.Channel.GetIvideonCameraDriversAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetIvideonCameraDriversResponse> GetIvideonCameraDriversAsync() {
            GetIvideonCameraDriversRequest inValue = new GetIvideonCameraDriversRequest();
            return ((ILNetworkService)(this)).GetIvideonCameraDriversAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPhotoidentificationPersonalDataResponse ILNetworkService.GetPhotoidentificationPersonalData(GetPhotoidentificationPersonalDataRequest request) {
            return base.Channel.GetPhotoidentificationPersonalData(request);
        }
        
        /// <summary>
        /// Takes the same cellId as GetScreenCellPhotoIdentificationContent but returns an array of
        /// PhotoidentificationPersonalData. The two are separate round trips, so their results can
        /// reflect server state at different moments.
        /// </summary>
        public PhotoidentificationPersonalData[] GetPhotoidentificationPersonalData(string cellId) {
            GetPhotoidentificationPersonalDataRequest inValue = new GetPhotoidentificationPersonalDataRequest();
            inValue.cellId = cellId;
            return ((ILNetworkService)(this)).GetPhotoidentificationPersonalData(inValue).GetPhotoidentificationPersonalDataResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPhotoidentificationPersonalDataResponse> ILNetworkService.GetPhotoidentificationPersonalDataAsync(GetPhotoidentificationPersonalDataRequest request) {
            return base.Channel.GetPhotoidentificationPersonalDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPhotoidentificationPersonalDataResponse> GetPhotoidentificationPersonalDataAsync(string cellId) {
            GetPhotoidentificationPersonalDataRequest inValue = new GetPhotoidentificationPersonalDataRequest();
            inValue.cellId = cellId;
            return ((ILNetworkService)(this)).GetPhotoidentificationPersonalDataAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEmailAddressesResponse ILNetworkService.GetEmailAddresses(GetEmailAddressesRequest request) {
            return base.Channel.GetEmailAddresses(request);
        }
        
        /// <summary>
        /// owner, an EmailAddressOwner value, and the ownerId string go into the same request and
        /// together select whose addresses are listed. Neither is checked here before sending.
        /// </summary>
        public EmailAddressInfo[] GetEmailAddresses(EmailAddressOwner owner, string ownerId) {
            GetEmailAddressesRequest inValue = new GetEmailAddressesRequest();
            inValue.owner = owner;
            inValue.ownerId = ownerId;
            return ((ILNetworkService)(this)).GetEmailAddresses(inValue).GetEmailAddressesResult;
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEmailAddressesResponse> ILNetworkService.GetEmailAddressesAsync(GetEmailAddressesRequest request) {
            return base.Channel.GetEmailAddressesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetEmailAddressesResponse> GetEmailAddressesAsync(EmailAddressOwner owner, string ownerId) {
            GetEmailAddressesRequest inValue = new GetEmailAddressesRequest();
            inValue.owner = owner;
            inValue.ownerId = ownerId;
            return ((ILNetworkService)(this)).GetEmailAddressesAsync(inValue);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEmailAddressesIncludeRemovedEmployeesResponse ILNetworkService.GetEmailAddressesIncludeRemovedEmployees(GetEmailAddressesIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetEmailAddressesIncludeRemovedEmployees(request);
        }
        
        /// <summary>
        /// includeRemovedEmployees is the one field beyond what GetEmailAddresses sends, and it
        /// targets a separate operation. Passing false therefore still goes to
        /// GetEmailAddressesIncludeRemovedEmployees on the service, not to GetEmailAddresses, and
        /// the result comes from that operation.
        /// </summary>
        public EmailAddressInfo[] GetEmailAddressesIncludeRemovedEmployees(EmailAddressOwner owner, string ownerId, bool includeRemovedEmployees) {
            GetEmailAddressesIncludeRemovedEmployeesRequest inValue = new GetEmailAddressesIncludeRemovedEmployeesRequest();
            inValue.owner = owner;
            inValue.ownerId = ownerId;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            return ((ILNetworkService)(this)).GetEmailAddressesIncludeRemovedEmployees(inValue).GetEmailAddressesIncludeRemovedEmployeesResult;
        }
    }
}
