using System.Runtime.Serialization;
using System.CodeDom.Compiler;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Reaction
{
    /// <summary>
    /// Тип действия в Реакции
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"),
    DataContractAttribute(Name="ReactionActionType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Reaction")]
    public enum ReactionActionType : int
    {
        [EnumMemberAttribute()]
        SendSMS = 0,
        [EnumMemberAttribute()]
        SendEmail = 1,
        [EnumMemberAttribute()]
        ExecuteProgram = 2,
        [EnumMemberAttribute()]
        RecordVideo = 3,
    }

    /// <summary>
    /// Тип события-инициатора Реакции
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"),
    DataContractAttribute(Name="ReactionEventType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Reaction")]
    public enum ReactionEventType : int
    {
        /// <summary>
        /// Событие от оборудования
        /// </summary>
        [EnumMemberAttribute()]
        EventsFromDevices = 0
    }
}
