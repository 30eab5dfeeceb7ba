// The network's entities that stand nowhere else, with the members their callers use (LServerInfo, LNetworkChanges, the
// drivers' data contracts, the driver filter's view model, the link and operation results); the enums of the server's XML
// namespaces that the client's copies (CalraTec) also hold take their values.
namespace SyteLin.BeltaNo.DAL.Entities.Entity
{
    public enum ServerType
    {
        DeviceServer = 0,
    }

    public class LDriverAdded { }

    public class LNetworkAdded { }

    public class LResourceInfo { }

    public class LServerAdded { }

    public class LResourcePropertyValue { }

    public enum ResourceType { }

    public enum LinkType
    {
        NetworkToSubnetwork = 0,
        ZoneToDriver = 1,
    }

    public enum CUDType { }
}

namespace SyteLin.BeltaNo.DAL.Entities.Driver
{
    public enum DeviceStateEnum { }

    public enum OperationType
    {
        MethodInvoke = 0,
    }

    public enum OperationResultType
    {
        Success = 0,
        Fault = 1,
    }
}

namespace SyteLin.BeltaNo.DAL.Entities.Driver.NTechLab
{
    public enum NTechLabConfigSyncState { }
}
