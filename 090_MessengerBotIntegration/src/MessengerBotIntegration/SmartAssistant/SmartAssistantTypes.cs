/*
 * Enums for assistant method identifiers and add-person outcomes. Each SmartAssistantMethod member
 * carries a Text attribute with its string name.
 */
namespace MessengerBotIntegration.SmartAssistant
{
    public enum SmartAssistantMethod
    {
       [Text("PostNotifyPersonAsync")]
       PostNotifyPerson = 0,

       [Text("UpdateConfigsAsync")]
       UpdateConfigs = 1,

        [Text("PostServerResponseAsync")]
        PostServerResponse = 2,

        [Text("UpdateServerCapabilities")]
        UpdateServerCapabilities = 3,
    }
}

namespace MessengerBotIntegration.SmartAssistant.Types
{
    /// <summary>
    /// The members have no explicit numbers, so their values run from 0 (Ok) to 7
    /// (MaxPersonInDbReached), and reordering them changes those numbers.
    /// </summary>
    public enum AddPersonCommandResult
    {
        Ok,
        SmallSize,
        FaceNoFound,
        FaceUpsideDown,
        FaceBlurred,
        LowQuality,
        UnknowError,
        MaxPersonInDbReached
    }
}
