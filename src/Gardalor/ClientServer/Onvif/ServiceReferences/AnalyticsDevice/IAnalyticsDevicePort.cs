using System.CodeDom.Compiler;
using System.ServiceModel;
using Schema = Gardalor.ClientServer.Onvif.ServiceReferences.Schema;

namespace Gardalor.ClientServer.Onvif.ServiceReferences.AnalyticsDevice
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://www.onvif.org/ver10/analyticsdevice/wsdl", Name = "AnalyticsDevicePort", ConfigurationName = "AnalyticsDevicePort")]
    internal interface IAnalyticsDevicePort
    {
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [XmlSerializerFormat]
        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/GetServiceCapabilities")]
        [return: MessageParameter(Name = "Capabilities")]
        Capabilities GetServiceCapabilities();

        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/DeleteAnalyticsEngineControl")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        void DeleteAnalyticsEngineControl(string ConfigurationToken);

        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [XmlSerializerFormat]
        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/CreateAnalyticsEngineControl")]
        CreateAnalyticsEngineControlResponse CreateAnalyticsEngineControl(CreateAnalyticsEngineControlRequest request);

        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/SetAnalyticsEngineControl")]
        [XmlSerializerFormat]
        void SetAnalyticsEngineControl(Schema.AnalyticsEngineControl Configuration, bool ForcePersistence);

        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/GetAnalyticsEngineControl")]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "Configuration")]
        Schema.AnalyticsEngineControl GetAnalyticsEngineControl(string ConfigurationToken);

        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/GetAnalyticsEngineControls")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "AnalyticsEngineControls")]
        GetAnalyticsEngineControlsResponse GetAnalyticsEngineControls(GetAnalyticsEngineControlsRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/GetAnalyticsEngine")]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "Configuration")]
        Schema.AnalyticsEngine GetAnalyticsEngine(string ConfigurationToken);

        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/GetAnalyticsEngines")]
        [return: MessageParameter(Name = "Configuration")]
        GetAnalyticsEnginesResponse GetAnalyticsEngines(GetAnalyticsEnginesRequest request);

        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/SetVideoAnalyticsConfiguration")]
        void SetVideoAnalyticsConfiguration(Schema.VideoAnalyticsConfiguration Configuration, bool ForcePersistence);

        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/SetAnalyticsEngineInput")]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [XmlSerializerFormat]
        void SetAnalyticsEngineInput(Schema.AnalyticsEngineInput Configuration, bool ForcePersistence);

        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/GetAnalyticsEngineInput")]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "Configuration")]
        Schema.AnalyticsEngineInput GetAnalyticsEngineInput(string ConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/GetAnalyticsEngineInputs")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "Configuration")]
        GetAnalyticsEngineInputsResponse GetAnalyticsEngineInputs(GetAnalyticsEngineInputsRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/GetAnalyticsDeviceStreamUri")]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "Uri")]
        GetAnalyticsDeviceStreamUriResponse GetAnalyticsDeviceStreamUri(GetAnalyticsDeviceStreamUriRequest request);

        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/GetVideoAnalyticsConfiguration")]
        [XmlSerializerFormat]
        [return: MessageParameter(Name = "Configuration")]
        Schema.VideoAnalyticsConfiguration GetVideoAnalyticsConfiguration(string ConfigurationToken);

        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/CreateAnalyticsEngineInputs")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        CreateAnalyticsEngineInputsResponse CreateAnalyticsEngineInputs(CreateAnalyticsEngineInputsRequest request);

        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [XmlSerializerFormat]
        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/DeleteAnalyticsEngineInputs")]
        DeleteAnalyticsEngineInputsResponse DeleteAnalyticsEngineInputs(DeleteAnalyticsEngineInputsRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver10/analyticsdevice/wsdl/GetAnalyticsState")]
        [XmlSerializerFormat]
        [ServiceKnownType(typeof(Schema.ConfigurationEntity))]
        [return: MessageParameter(Name = "State")]
        Schema.AnalyticsStateInformation GetAnalyticsState(string AnalyticsEngineControlToken);
    }
}
