using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Xml.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX;

namespace CalraTec
{
  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
   WrapperName = "GetWorkSchedulesByEmployeeIDIncludeRemovedEmployees",
   WrapperNamespace = "http://www.rusguardsecurity.ru",
   IsWrapped = true)]
  public class GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesRequest
  {

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    public string employeeID;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 1)]
    public int pageNumber;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 2)]
    public int pageSize;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 3)]
    public WorkScheduleSortedColumn sortedColumn;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 4)]
    public SortOrder sortOrder;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 5)]
    public WorkSchedulesOwner workSchedulesOwner;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 6)]
    public bool includeRemovedEmployees;

    public GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesRequest()
    {
    }

    public GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesRequest(
      string employeeID,
      int pageNumber,
      int pageSize,
      WorkScheduleSortedColumn sortedColumn,
      SortOrder sortOrder,
      WorkSchedulesOwner workSchedulesOwner,
      bool includeRemovedEmployees)
    {
      this.employeeID = employeeID;
      this.pageNumber = pageNumber;
      this.pageSize = pageSize;
      this.sortedColumn = sortedColumn;
      this.sortOrder = sortOrder;
      this.workSchedulesOwner = workSchedulesOwner;
      this.includeRemovedEmployees = includeRemovedEmployees;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlElement(IsNullable = true)]
    public WorkSchedulesData GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResult;

    public GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResponse()
    {
    }

    public GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResponse(
      WorkSchedulesData GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResult)
    {
      this.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResult = GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetWorkSchedulesByEmployeeGroupID",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetWorkSchedulesByEmployeeGroupIDRequest
  {

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    public string employeeGroupID;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 1)]
    public int pageNumber;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 2)]
    public int pageSize;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 3)]
    public WorkScheduleSortedColumn sortedColumn;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 4)]
    public SortOrder sortOrder;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 5)]
    public WorkSchedulesOwner workSchedulesOwner;

    public GetWorkSchedulesByEmployeeGroupIDRequest()
    {
    }

    public GetWorkSchedulesByEmployeeGroupIDRequest(
      string employeeGroupID,
      int pageNumber,
      int pageSize,
      WorkScheduleSortedColumn sortedColumn,
      SortOrder sortOrder,
      WorkSchedulesOwner workSchedulesOwner)
    {
      this.employeeGroupID = employeeGroupID;
      this.pageNumber = pageNumber;
      this.pageSize = pageSize;
      this.sortedColumn = sortedColumn;
      this.sortOrder = sortOrder;
      this.workSchedulesOwner = workSchedulesOwner;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetWorkSchedulesByEmployeeGroupIDResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetWorkSchedulesByEmployeeGroupIDResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlElement(IsNullable = true)]
    public WorkSchedulesData GetWorkSchedulesByEmployeeGroupIDResult;

    public GetWorkSchedulesByEmployeeGroupIDResponse()
    {
    }

    public GetWorkSchedulesByEmployeeGroupIDResponse(
      WorkSchedulesData GetWorkSchedulesByEmployeeGroupIDResult)
    {
      this.GetWorkSchedulesByEmployeeGroupIDResult = GetWorkSchedulesByEmployeeGroupIDResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetEmployeeForAlcoGroup",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetEmployeeForAlcoGroupRequest
  {

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    public string alcoGroupId;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 1)]
    public int pageNumber;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 2)]
    public int pageSize;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 3)]
    public EmployeeSortedColumn sortedColumn;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 4)]
    public SortOrder sortOrder;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 5)]
    public bool isCountingEmployeesEveryTime;

    public GetEmployeeForAlcoGroupRequest()
    {
    }

    public GetEmployeeForAlcoGroupRequest(
      string alcoGroupId,
      int pageNumber,
      int pageSize,
      EmployeeSortedColumn sortedColumn,
      SortOrder sortOrder,
      bool isCountingEmployeesEveryTime)
    {
      this.alcoGroupId = alcoGroupId;
      this.pageNumber = pageNumber;
      this.pageSize = pageSize;
      this.sortedColumn = sortedColumn;
      this.sortOrder = sortOrder;
      this.isCountingEmployeesEveryTime = isCountingEmployeesEveryTime;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetEmployeeForAlcoGroupResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetEmployeeForAlcoGroupResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlElement(IsNullable = true)]
    public EmployeesInfoData GetEmployeeForAlcoGroupResult;

    public GetEmployeeForAlcoGroupResponse()
    {
    }

    public GetEmployeeForAlcoGroupResponse(
      EmployeesInfoData GetEmployeeForAlcoGroupResult)
    {
      this.GetEmployeeForAlcoGroupResult = GetEmployeeForAlcoGroupResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetEmployeePageForAlcoGroup",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetEmployeePageForAlcoGroupRequest
  {

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    public string alcoGroupId;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 1)]
    public int pageNumber;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 2)]
    public int pageSize;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 3)]
    public EmployeeSortedColumn sortedColumn;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 4)]
    public SortOrder sortOrder;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 5)]
    [XmlElement(IsNullable = true)]
    public EmployeesFilter filter;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 6)]
    [XmlElement(IsNullable = true)]
    public string employeeSearchId;

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 7)]
    public bool onlyCount;

    public GetEmployeePageForAlcoGroupRequest()
    {
    }

    public GetEmployeePageForAlcoGroupRequest(
      string alcoGroupId,
      int pageNumber,
      int pageSize,
      EmployeeSortedColumn sortedColumn,
      SortOrder sortOrder,
      EmployeesFilter filter,
      string employeeSearchId,
      bool onlyCount)
    {
      this.alcoGroupId = alcoGroupId;
      this.pageNumber = pageNumber;
      this.pageSize = pageSize;
      this.sortedColumn = sortedColumn;
      this.sortOrder = sortOrder;
      this.filter = filter;
      this.employeeSearchId = employeeSearchId;
      this.onlyCount = onlyCount;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetEmployeePageForAlcoGroupResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetEmployeePageForAlcoGroupResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlElement(IsNullable = true)]
    public EmployeesInfoData GetEmployeePageForAlcoGroupResult;

    public GetEmployeePageForAlcoGroupResponse()
    {
    }

    public GetEmployeePageForAlcoGroupResponse(
      EmployeesInfoData GetEmployeePageForAlcoGroupResult)
    {
      this.GetEmployeePageForAlcoGroupResult = GetEmployeePageForAlcoGroupResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetWorkplaces",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetWorkplacesRequest
  {
    public GetWorkplacesRequest()
    {
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetWorkplacesResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetWorkplacesResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlArray(IsNullable = true)]
    [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Workplace")]
    public WorkplaceInfo[] GetWorkplacesResult;

    public GetWorkplacesResponse()
    {
    }

    public GetWorkplacesResponse(
      WorkplaceInfo[] GetWorkplacesResult)
    {
      this.GetWorkplacesResult = GetWorkplacesResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMELREMEX_IIDKs",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMELREMEX_IIDKsRequest
  {
    public GetMELREMEX_IIDKsRequest()
    {
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMELREMEX_IIDKsResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMELREMEX_IIDKsResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlArray(IsNullable = true)]
    [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX")]
    public MELREMEX_IIDK_SlimInfo[] GetMELREMEX_IIDKsResult;

    public GetMELREMEX_IIDKsResponse()
    {
    }

    public GetMELREMEX_IIDKsResponse(
      MELREMEX_IIDK_SlimInfo[] GetMELREMEX_IIDKsResult)
    {
      this.GetMELREMEX_IIDKsResult = GetMELREMEX_IIDKsResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMELREMEX_Recognition",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMELREMEX_RecognitionRequest
  {
    public GetMELREMEX_RecognitionRequest()
    {
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMELREMEX_RecognitionResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMELREMEX_RecognitionResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlArray(IsNullable = true)]
    [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX")]
    public MELREMEX_Recognition_SlimInfo[] GetMELREMEX_RecognitionResult;

    public GetMELREMEX_RecognitionResponse()
    {
    }

    public GetMELREMEX_RecognitionResponse(
      MELREMEX_Recognition_SlimInfo[] GetMELREMEX_RecognitionResult)
    {
      this.GetMELREMEX_RecognitionResult = GetMELREMEX_RecognitionResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMELREMEX_Drivers",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMELREMEX_DriversRequest
  {

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    public string integrationPointId;

    public GetMELREMEX_DriversRequest()
    {
    }

    public GetMELREMEX_DriversRequest(
      string integrationPointId)
    {
      this.integrationPointId = integrationPointId;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMELREMEX_DriversResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMELREMEX_DriversResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlArray(IsNullable = true)]
    [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX")]
    public MELREMEX_Driver_SlimInfo[] GetMELREMEX_DriversResult;

    public GetMELREMEX_DriversResponse()
    {
    }

    public GetMELREMEX_DriversResponse(
      MELREMEX_Driver_SlimInfo[] GetMELREMEX_DriversResult)
    {
      this.GetMELREMEX_DriversResult = GetMELREMEX_DriversResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMELREMEX_IIDK_Slaves",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMELREMEX_IIDK_SlavesRequest
  {

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    public string iidkId;

    public GetMELREMEX_IIDK_SlavesRequest()
    {
    }

    public GetMELREMEX_IIDK_SlavesRequest(
      string iidkId)
    {
      this.iidkId = iidkId;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMELREMEX_IIDK_SlavesResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMELREMEX_IIDK_SlavesResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlArray(IsNullable = true)]
    [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX")]
    public MELREMEX_Slave_SlimInfo[] GetMELREMEX_IIDK_SlavesResult;

    public GetMELREMEX_IIDK_SlavesResponse()
    {
    }

    public GetMELREMEX_IIDK_SlavesResponse(
      MELREMEX_Slave_SlimInfo[] GetMELREMEX_IIDK_SlavesResult)
    {
      this.GetMELREMEX_IIDK_SlavesResult = GetMELREMEX_IIDK_SlavesResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "Get_MELREMEX_DriverEventsPlayback",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class Get_MELREMEX_DriverEventsPlaybackRequest
  {

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    public int driverId;

    public Get_MELREMEX_DriverEventsPlaybackRequest()
    {
    }

    public Get_MELREMEX_DriverEventsPlaybackRequest(
      int driverId)
    {
      this.driverId = driverId;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "Get_MELREMEX_DriverEventsPlaybackResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class Get_MELREMEX_DriverEventsPlaybackResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlArray(IsNullable = true)]
    [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX")]
    public MELREMEX_DriverEventPlaybackSlimInfo[] Get_MELREMEX_DriverEventsPlaybackResult;

    public Get_MELREMEX_DriverEventsPlaybackResponse()
    {
    }

    public Get_MELREMEX_DriverEventsPlaybackResponse(
      MELREMEX_DriverEventPlaybackSlimInfo[] Get_MELREMEX_DriverEventsPlaybackResult)
    {
      this.Get_MELREMEX_DriverEventsPlaybackResult = Get_MELREMEX_DriverEventsPlaybackResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetAllMaps",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetAllMapsRequest
  {

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    public string mapsWorkplaceModuleId;

    public GetAllMapsRequest()
    {
    }

    public GetAllMapsRequest(
      string mapsWorkplaceModuleId)
    {
      this.mapsWorkplaceModuleId = mapsWorkplaceModuleId;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetAllMapsResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetAllMapsResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlArray(IsNullable = true)]
    [XmlArrayItem(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace")]
    public MapInfo[] GetAllMapsResult;

    public GetAllMapsResponse()
    {
    }

    public GetAllMapsResponse(
      MapInfo[] GetAllMapsResult)
    {
      this.GetAllMapsResult = GetAllMapsResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMapById",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMapByIdRequest
  {

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    public string id;

    public GetMapByIdRequest()
    {
    }

    public GetMapByIdRequest(
      string id)
    {
      this.id = id;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMapByIdResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMapByIdResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlElement(IsNullable = true)]
    public MapInfo GetMapByIdResult;

    public GetMapByIdResponse()
    {
    }

    public GetMapByIdResponse(
      MapInfo GetMapByIdResult)
    {
      this.GetMapByIdResult = GetMapByIdResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMapImage",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMapImageRequest
  {

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    public string id;

    public GetMapImageRequest()
    {
    }

    public GetMapImageRequest(
      string id)
    {
      this.id = id;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetMapImageResponse",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetMapImageResponse
  {
    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    [XmlElement(DataType = "base64Binary", IsNullable = true)]
    public byte[] GetMapImageResult;

    public GetMapImageResponse()
    {
    }

    public GetMapImageResponse(
      byte[] GetMapImageResult)
    {
      this.GetMapImageResult = GetMapImageResult;
    }
  }

  [GeneratedCode("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThrough]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  [MessageContract(
    WrapperName = "GetAcsConfiguratorSettingsByWorkplaceModule",
    WrapperNamespace = "http://www.rusguardsecurity.ru",
    IsWrapped = true)]
  public class GetAcsConfiguratorSettingsByWorkplaceModuleRequest
  {

    [MessageBodyMember(
      Namespace = "http://www.rusguardsecurity.ru",
      Order = 0)]
    public string id;

    public GetAcsConfiguratorSettingsByWorkplaceModuleRequest()
    {
    }

    public GetAcsConfiguratorSettingsByWorkplaceModuleRequest(
      string id)
    {
      this.id = id;
    }
  }
}
