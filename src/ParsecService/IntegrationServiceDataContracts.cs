#pragma warning disable 1591
// The data contracts of the integration service that IntegrationServiceSoapClient names and no file holds (written
// from their callers: the result's code and message, the territory's id, parent, name and type; the others carry no
// member any caller reads).
namespace ParsecService {
    using System;
    using System.Runtime.Serialization;

    [DataContract(Name="BaseResult", Namespace="http://parsec.ru/Parsec3IntergationService")]
    [KnownType(typeof(GuidResult))]
    [KnownType(typeof(SessionResult))]
    public class BaseResult : BaseObject {
        [DataMember(IsRequired=true)]
        public int Result { get; set; }

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string ErrorMessage { get; set; }
    }

    [DataContract(Name="GuidResult", Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GuidResult : BaseResult {
        [DataMember(IsRequired=true)]
        public Guid Value { get; set; }
    }

    [DataContract(Name="BaseTerritory", Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class BaseTerritory : BaseObject {
        [DataMember(IsRequired=true)]
        public Guid ID { get; set; }

        [DataMember(IsRequired=true, Order=1)]
        public byte TYPE { get; set; }

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string NAME { get; set; }
    }

    [DataContract(Name="Territory", Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class Territory : BaseTerritory {
        [DataMember(IsRequired=true)]
        public Guid PARENT_ID { get; set; }
    }

    [DataContract(Name="TerritoryWithComponent", Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class TerritoryWithComponent : Territory { }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class VisitorRequest : BaseObject { }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class PersonScheduleFix : BaseObject {
        [DataMember(IsRequired=true)]
        public int TYPE_ID { get; set; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class PersonExtraFieldTemplate : BaseObject { }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class HardwareState : BaseObject { }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class EventObject : BaseObject { }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class EventHistoryQueryParams : BaseObject { }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class AccessGroup : BaseObject { }

    [CollectionDataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class ArrayOfDateTime : System.Collections.Generic.List<DateTime> { }

    [CollectionDataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class ArrayOfUnsignedInt : System.Collections.Generic.List<uint> { }

    [CollectionDataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class ArrayOfBase64Binary : System.Collections.Generic.List<byte[]> { }

    [CollectionDataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class ArrayOfAnyType : System.Collections.Generic.List<object> { }

    [DataContract(Namespace="http://www.w3.org/2001/XMLSchema")]
    public enum XmlTypeCode { [EnumMember] None }
}
