/*
 * Holds one notification's data. Type, initiator type and initiator name are fixed at
 * construction, while Description can be replaced later through its public setter.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.Config;

public class NotificationInfo
{
    #region Поля и конструкторы

    private readonly NotificationType _notificationType;
    private readonly NotificationInitiatorType _initiatorType;
    private readonly string _initiatorName;
    /// <summary>
    /// The only field that is not readonly, because it backs the settable Description.
    /// </summary>
    private string _description;

    /// <summary>
    /// Delegates to the full constructor with an empty initiator name.
    /// </summary>
    public NotificationInfo(NotificationType notificationType, NotificationInitiatorType initiatorType, string description) :
        this(notificationType, initiatorType, string.Empty, description)
    {
    }

    public NotificationInfo(NotificationType notificationType, NotificationInitiatorType initiatorType, string initiatorName, string description)
    {
        _notificationType = notificationType;
        _initiatorType = initiatorType;
        // Goes through the property setter, so any logic later added to the setter also runs at
        // construction.
        Description = description;
        _initiatorName = initiatorName;
    }

    #endregion

    #region Свойства

    public NotificationType NotificationType
    {
        get { return _notificationType; }
    }

    public NotificationInitiatorType InitiatorType
    {
        get { return _initiatorType; }
    }

    public string InitiatorName
    {
        get { return _initiatorName; }
    }

    public string Description
    {
        get { return _description; }
        set { _description = value; }
    }

    #endregion
}
