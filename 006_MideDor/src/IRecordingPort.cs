using System.CodeDom.Compiler;
using System.ServiceModel;

[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[ServiceContract(Namespace="http://www.onvif.org/ver10/recording/wsdl", ConfigurationName="OnvifRecordingControl.RecordingPort")]
public interface IRecordingPort
{
    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/GetServiceCapabilities", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="Capabilities")]
    MideDor.OnvifRecordingControl.Capabilities GetServiceCapabilities();

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/CreateRecording", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="RecordingToken")]
    string CreateRecording(MideDor.OnvifRecordingControl.RecordingConfiguration RecordingConfiguration);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/DeleteRecording", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    void DeleteRecording(string RecordingToken);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/GetRecordings", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="RecordingItem")]
    GetRecordingsResponse GetRecordings(GetRecordingsRequest request);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/SetRecordingConfiguration", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    void SetRecordingConfiguration(string RecordingToken, MideDor.OnvifRecordingControl.RecordingConfiguration RecordingConfiguration);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/GetRecordingConfiguration", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="RecordingConfiguration")]
    MideDor.OnvifRecordingControl.RecordingConfiguration GetRecordingConfiguration(string RecordingToken);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/GetRecordingOptions", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="Options")]
    MideDor.OnvifRecordingControl.RecordingOptions GetRecordingOptions(string RecordingToken);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/CreateTrack", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="TrackToken")]
    string CreateTrack(string RecordingToken, MideDor.OnvifRecordingControl.TrackConfiguration TrackConfiguration);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/DeleteTrack", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    void DeleteTrack(string RecordingToken, string TrackToken);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/GetTrackConfiguration", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="TrackConfiguration")]
    MideDor.OnvifRecordingControl.TrackConfiguration GetTrackConfiguration(string RecordingToken, string TrackToken);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/SetTrackConfiguration", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    void SetTrackConfiguration(string RecordingToken, string TrackToken, MideDor.OnvifRecordingControl.TrackConfiguration TrackConfiguration);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/CreateRecordingJob", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="JobToken")]
    string CreateRecordingJob(ref MideDor.OnvifRecordingControl.RecordingJobConfiguration JobConfiguration);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/DeleteRecordingJob", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    void DeleteRecordingJob(string JobToken);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/GetRecordingJobs", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="JobItem")]
    GetRecordingJobsResponse GetRecordingJobs(GetRecordingJobsRequest request);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/SetRecordingJobConfiguration", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    void SetRecordingJobConfiguration(string JobToken, ref MideDor.OnvifRecordingControl.RecordingJobConfiguration JobConfiguration);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/GetRecordingJobConfiguration", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="JobConfiguration")]
    MideDor.OnvifRecordingControl.RecordingJobConfiguration GetRecordingJobConfiguration(string JobToken);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/SetRecordingJobMode", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    void SetRecordingJobMode(string JobToken, string Mode);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/GetRecordingJobState", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="State")]
    MideDor.OnvifRecordingControl.RecordingJobStateInformation GetRecordingJobState(string JobToken);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/ExportRecordedData", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="OperationToken")]
    ExportRecordedDataResponse ExportRecordedData(ExportRecordedDataRequest request);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/StopExportRecordedData", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="Progress")]
    StopExportRecordedDataResponse StopExportRecordedData(StopExportRecordedDataRequest request);

    [OperationContract(Action="http://www.onvif.org/ver10/recording/wsdl/GetExportRecordedDataState", ReplyAction="*")]
    [XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="Progress")]
    GetExportRecordedDataStateResponse GetExportRecordedDataState(GetExportRecordedDataStateRequest request);
}
