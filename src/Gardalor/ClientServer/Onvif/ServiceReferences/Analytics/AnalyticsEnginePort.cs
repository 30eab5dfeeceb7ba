using System.CodeDom.Compiler;
using System.ServiceModel;

namespace Gardalor.ClientServer.Onvif.ServiceReferences.Analytics
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://www.onvif.org/ver20/analytics/wsdl", ConfigurationName = "AnalyticsEnginePort")]
    internal interface AnalyticsEnginePort
    {
        [ServiceKnownType(typeof(MessageDescription))]
        [XmlSerializerFormat]
        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/GetServiceCapabilities")]
        [return: MessageParameter(Name = "Capabilities")]
        Capabilities GetServiceCapabilities();

        [XmlSerializerFormat]
        [ServiceKnownType(typeof(MessageDescription))]
        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/GetSupportedAnalyticsModules")]
        [return: MessageParameter(Name = "SupportedAnalyticsModules")]
        SupportedAnalyticsModules GetSupportedAnalyticsModules(string ConfigurationToken);

        [XmlSerializerFormat]
        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/GetAnalyticsModuleOptions")]
        [ServiceKnownType(typeof(MessageDescription))]
        [return: MessageParameter(Name = "Options")]
        GetAnalyticsModuleOptionsResponse GetAnalyticsModuleOptions(GetAnalyticsModuleOptionsRequest request);

        [XmlSerializerFormat]
        [ServiceKnownType(typeof(MessageDescription))]
        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/CreateAnalyticsModules")]
        CreateAnalyticsModulesResponse CreateAnalyticsModules(CreateAnalyticsModulesRequest request);

        [XmlSerializerFormat]
        [ServiceKnownType(typeof(MessageDescription))]
        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/DeleteAnalyticsModules")]
        DeleteAnalyticsModulesResponse DeleteAnalyticsModules(DeleteAnalyticsModulesRequest request);

        [XmlSerializerFormat]
        [ServiceKnownType(typeof(MessageDescription))]
        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/GetAnalyticsModules")]
        [return: MessageParameter(Name = "AnalyticsModule")]
        GetAnalyticsModulesResponse GetAnalyticsModules(GetAnalyticsModulesRequest request);

        [XmlSerializerFormat]
        [ServiceKnownType(typeof(MessageDescription))]
        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/ModifyAnalyticsModules")]
        ModifyAnalyticsModulesResponse ModifyAnalyticsModules(ModifyAnalyticsModulesRequest request);
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://www.onvif.org/ver20/analytics/wsdl", Name = "RuleEnginePort", ConfigurationName = "RuleEnginePort")]
    internal interface IRuleEnginePort
    {
        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/GetSupportedRules")]
        [ServiceKnownType(typeof(MessageDescription))]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "SupportedRules")]
        SupportedRules GetSupportedRules(string ConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/CreateRules")]
        [ServiceKnownType(typeof(MessageDescription))]
        [XmlSerializerFormat]
        CreateRulesResponse CreateRules(CreateRulesRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/DeleteRules")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(MessageDescription))]
        DeleteRulesResponse DeleteRules(DeleteRulesRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/GetRules")]
        [ServiceKnownType(typeof(MessageDescription))]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "Rule")]
        GetRulesResponse GetRules(GetRulesRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/GetRuleOptions")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(MessageDescription))]
        [return: MessageParameter(Name = "RuleOptions")]
        GetRuleOptionsResponse GetRuleOptions(GetRuleOptionsRequest request);

        [XmlSerializerFormat]
        [OperationContract(Action = "http://www.onvif.org/ver20/analytics/wsdl/ModifyRules")]
        [ServiceKnownType(typeof(MessageDescription))]
        ModifyRulesResponse ModifyRules(ModifyRulesRequest request);
    }
}
