// The key storage entities' base (LKeyInfo's); the same contract as sources.cs's StateBase (left out): the state of the entry.
namespace SyteLin.BeltaNo.DAL.Entities.Entity.StorageState {

    using System.Runtime.Serialization;

    [DataContract(Name="LStateBase", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.StorageState")]
    [KnownType(typeof(LKeyInfo))]
    public partial class LStateBase : object, IExtensibleDataObject {

        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember()]
        public StorageStateEnum State { get; set; }
    }
}
