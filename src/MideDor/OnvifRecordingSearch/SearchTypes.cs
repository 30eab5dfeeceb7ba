namespace MideDor.OnvifRecordingSearch {
    using System.Xml.Serialization;
    
    // The ONVIF schema types (http://www.onvif.org/ver10/schema) that the recording search messages carry,
    // with the members their callers use.
    
    /// <summary>Where a search looks; left empty, the device searches all its recordings.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class SearchScope {
    }
    
    /// <summary>Which events an event search returns; left empty, all of them.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class EventFilter {
    }
    
    /// <summary>The media attributes of a recording at a point in time.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class MediaAttributes {
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum SearchState {
        Queued,
        Searching,
        Completed,
        Unknown,
    }
    
    /// <summary>One recording a search found and the span of time it holds.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class RecordingInformation {
        
        public string RecordingToken;
        
        public System.DateTime EarliestRecording;
        
        public System.DateTime LatestRecording;
    }
    
    /// <summary>The results of a recording search so far, and whether the search is still running.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class FindRecordingResultList {
        
        public SearchState SearchState;
        
        [System.Xml.Serialization.XmlElementAttribute("RecordingInformation")]
        public RecordingInformation[] RecordingInformation;
    }
    
    /// <summary>One event an event search found: the recording it belongs to, its time and its notification.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class FindEventResult {
        
        public string RecordingToken;
        
        public System.DateTime Time;
        
        public Gardalor.ClientServer.Onvif.ServiceReferences.Event.NotificationMessageHolderType Event;
    }
    
    /// <summary>The results of an event search so far, and whether the search is still running.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class FindEventResultList {
        
        public SearchState SearchState;
        
        [System.Xml.Serialization.XmlElementAttribute("Result")]
        public FindEventResult[] Result;
    }
    
    /// <summary>The PTZ position and metadata searches' filter and result types, which their messages name (nothing calls them).</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class PTZPositionFilter {
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class FindPTZPositionResultList {
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class MetadataFilter {
    }
    
    /// <summary>The search service's capabilities, the recording summary and the event filter type, which the
    /// search contract (ISearchPortService) names; nothing reads their members.</summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl")]
    public class Capabilities {
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class RecordingSummary {
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class FilterType {
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public class FindMetadataResultList {
    }
}
