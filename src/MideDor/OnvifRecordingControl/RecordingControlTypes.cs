namespace MideDor.OnvifRecordingControl {
    using System.Xml.Serialization;
    
    // The ONVIF types (http://www.onvif.org/ver10/schema) that the recording control messages carry; no
    // caller reads their members, so they stand as the message fields' types only.
    
    /// <summary>One recording of GetRecordings' answer.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class GetRecordingsResponseItem {
    }
    
    /// <summary>One recording job of GetRecordingJobs' answer.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class GetRecordingJobsResponseItem {
    }
    
    /// <summary>Which recordings an export takes; left empty, the device takes all of them.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class SearchScope {
    }
    
    /// <summary>The storage an export is written to.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class StorageReferencePath {
    }
    
    /// <summary>How far the export of each file has got.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class ArrayOfFileProgress {
    }
    
    /// <summary>The recording service's capabilities and the recording, track and job types that the recording
    /// contract (IRecordingPort.2.cs) names; nothing reads their members.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl")]
    public class Capabilities {
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/recording/wsdl")]
    public class RecordingOptions {
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class RecordingConfiguration {
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class TrackConfiguration {
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class RecordingJobConfiguration {
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class RecordingJobStateInformation {
    }
}
