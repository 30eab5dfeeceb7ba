namespace Gardalor.ClientServer.Onvif.ServiceReferences.Analytics {
    using System;

    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver20/analytics/wsdl", ConfigurationName="AnalyticsEnginePort")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    internal interface AnalyticsEnginePort {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/GetServiceCapabilities")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
        Capabilities GetServiceCapabilities();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/GetSupportedAnalyticsModules")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="SupportedAnalyticsModules")]
        SupportedAnalyticsModules GetSupportedAnalyticsModules(string ConfigurationToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/GetAnalyticsModuleOptions")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Options")]
        GetAnalyticsModuleOptionsResponse GetAnalyticsModuleOptions(GetAnalyticsModuleOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/CreateAnalyticsModules")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        CreateAnalyticsModulesResponse CreateAnalyticsModules(CreateAnalyticsModulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/DeleteAnalyticsModules")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        DeleteAnalyticsModulesResponse DeleteAnalyticsModules(DeleteAnalyticsModulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/GetAnalyticsModules")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="AnalyticsModule")]
        GetAnalyticsModulesResponse GetAnalyticsModules(GetAnalyticsModulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/ModifyAnalyticsModules")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        ModifyAnalyticsModulesResponse ModifyAnalyticsModules(ModifyAnalyticsModulesRequest request);
    }

    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver20/analytics/wsdl", Name="RuleEnginePort", ConfigurationName="RuleEnginePort")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    internal interface IRuleEnginePort {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/GetSupportedRules")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="SupportedRules")]
        SupportedRules GetSupportedRules(string ConfigurationToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/CreateRules")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        CreateRulesResponse CreateRules(CreateRulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/DeleteRules")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        DeleteRulesResponse DeleteRules(DeleteRulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/GetRules")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Rule")]
        GetRulesResponse GetRules(GetRulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/GetRuleOptions")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [return: System.ServiceModel.MessageParameterAttribute(Name="RuleOptions")]
        GetRuleOptionsResponse GetRuleOptions(GetRuleOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/ModifyRules")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        ModifyRulesResponse ModifyRules(ModifyRulesRequest request);
    }
}
