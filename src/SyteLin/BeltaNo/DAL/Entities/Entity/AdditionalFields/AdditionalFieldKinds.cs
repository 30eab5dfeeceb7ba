using System;
using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields
{
    // The two kinds AdditionalFieldBase.cs names among its known types and holds no class for, with the value the
    // other contracts give them (the global IntegerAdditionalField, "IntegerField"; CalraTec's OwnerListValue).
    [DataContract(Name = "IntegerField", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields")]
    public class IntegerField : AdditionalFieldBase
    {
        [DataMember]
        public Nullable<int> Value { get; set; }
    }

    [DataContract(Name = "OwnerListValue", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields")]
    public class OwnerListValue : OwnerValueBase
    {
        [DataMember]
        public ListItem Value { get; set; }
    }
}
