using System.ServiceModel;
using System.Xml.Serialization;

// The messages and types of the ONVIF analytics contracts (Onvif.cs, http://www.onvif.org/ver20/analytics/wsdl);
// AnalyticsService refuses every operation, so none carries members.
namespace Gardalor.ClientServer.Onvif.ServiceReferences.Analytics
{
    internal static class AnalyticsNs
    {
        public const string Wsdl = "http://www.onvif.org/ver20/analytics/wsdl";
        public const string Schema = "http://www.onvif.org/ver10/schema";
    }

    [XmlType(Namespace = AnalyticsNs.Wsdl)] public class Capabilities { }
    [XmlType(Namespace = AnalyticsNs.Schema)] public class MessageDescription { }
    [XmlType(Namespace = AnalyticsNs.Schema)] public class SupportedRules { }
    [XmlType(Namespace = AnalyticsNs.Schema)] public class SupportedAnalyticsModules { }
    [MessageContract(WrapperName = "CreateRules", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class CreateRulesRequest { }
    [MessageContract(WrapperName = "CreateRulesResponse", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class CreateRulesResponse { }
    [MessageContract(WrapperName = "DeleteRules", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class DeleteRulesRequest { }
    [MessageContract(WrapperName = "DeleteRulesResponse", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class DeleteRulesResponse { }
    [MessageContract(WrapperName = "GetRules", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class GetRulesRequest { }
    [MessageContract(WrapperName = "GetRulesResponse", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class GetRulesResponse { }
    [MessageContract(WrapperName = "GetRuleOptions", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class GetRuleOptionsRequest { }
    [MessageContract(WrapperName = "GetRuleOptionsResponse", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class GetRuleOptionsResponse { }
    [MessageContract(WrapperName = "ModifyRules", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class ModifyRulesRequest { }
    [MessageContract(WrapperName = "ModifyRulesResponse", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class ModifyRulesResponse { }
    [MessageContract(WrapperName = "GetAnalyticsModuleOptions", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class GetAnalyticsModuleOptionsRequest { }
    [MessageContract(WrapperName = "GetAnalyticsModuleOptionsResponse", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class GetAnalyticsModuleOptionsResponse { }
    [MessageContract(WrapperName = "CreateAnalyticsModules", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class CreateAnalyticsModulesRequest { }
    [MessageContract(WrapperName = "CreateAnalyticsModulesResponse", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class CreateAnalyticsModulesResponse { }
    [MessageContract(WrapperName = "DeleteAnalyticsModules", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class DeleteAnalyticsModulesRequest { }
    [MessageContract(WrapperName = "DeleteAnalyticsModulesResponse", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class DeleteAnalyticsModulesResponse { }
    [MessageContract(WrapperName = "GetAnalyticsModules", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class GetAnalyticsModulesRequest { }
    [MessageContract(WrapperName = "GetAnalyticsModulesResponse", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class GetAnalyticsModulesResponse { }
    [MessageContract(WrapperName = "ModifyAnalyticsModules", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class ModifyAnalyticsModulesRequest { }
    [MessageContract(WrapperName = "ModifyAnalyticsModulesResponse", WrapperNamespace = AnalyticsNs.Wsdl, IsWrapped = true)] internal class ModifyAnalyticsModulesResponse { }
}
