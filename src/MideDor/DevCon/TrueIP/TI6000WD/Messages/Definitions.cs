namespace MideDor.DevCon.TrueIP.TI6000WD.Messages
{
    /// <summary>
    /// TI-6000WD protocol message type.
    /// </summary>
    internal enum TI_6000WD_MessageType
    {
        /// <summary>
        /// KeepAlive protocol message type.
        /// </summary>
        KeepAlive = 0,

        /// <summary>
        /// Content protocol message type.
        /// </summary>
        Content = 1
    }

    /// <summary>
    /// TI-6000WD protocol "method" message properties.
    /// </summary>
    internal enum TI_6000WD_MethodType
    {
        /// <summary>
        /// These numbers are fixed by the device protocol and have gaps, with 5 to 7 unused. Add
        /// new members with explicit values only.
        /// </summary>
        None = 0,
        System = 1,
        Register = 2,
        Control = 3,
        Alarm = 4,
        Call = 8
    }

    /// <summary>
    /// TI-6000WD protocol "action" message properties for "method" type is system.
    /// </summary>
    internal enum TI_6000WD_SystemAction
    {
        /// <summary>
        /// Vto, Vts and Vtc in these names show the direction: the sender comes first and the
        /// receiver after "To".
        /// </summary>
        VtoToVtsExtentionRequest = 11,
        VtsToVtoExtentionResponse = 12
    }

    /// <summary>
    /// TI-6000WD protocol "action" message properties for "method" type is control.
    /// </summary>
    internal enum TI_6000WD_ControlAction
    {
        VtcToVtoUnlockRequest = 1
    }

    /// <summary>
    /// TI-6000WD protocol "action" message properties for "method" type is register.
    /// </summary>
    internal enum TI_6000WD_RegisterAction
    {
        VtoToVtsRegisterRequest = 1,
        VtsToVtoRegisterResponse = 2,
        KeepAliveRequest = 3,
        KeepAliveResponse = 4
    }

    /// <summary>
    /// TI-6000WD protocol "action" message properties for "method" type is call.
    /// </summary>
    internal enum TI_6000WD_CallAction
    {
        /// <summary>
        /// Each action number has meaning only together with its method. Action 1 here is not the
        /// same message as action 1 under Register or Control.
        /// </summary>
        VtoToVtcInviteRequest = 1,
        VtcToVtoInviteResponse = 2,
        VtoToVtcAck = 3,
        VtoToVtcCancelRequest = 8,
        VtoToVtcByeRequest = 10,
        VtoToVtcByeResponse = 11,
        VtoToVtcUnknownRequest = 12,
        VtcToVtcUnknownResponse = 13
    }

    /// <summary>
    /// TI-6000WD protocol "action" magic values.
    /// </summary>
    internal enum TI_6000WD_ActionMagicId
    {
        /// <summary>
        /// The values are out of order, so always match them by value. HangUp is 801,
        /// InviteResponse 180 and Other 200.
        /// </summary>
        None = 0,
        /// <summary>
        /// Used when VTS want to hang up (finish a call).
        /// </summary>
        HangUp = 801,
        /// <summary>
        /// Used in invite response messages.
        /// </summary>
        InviteResponse = 180,
        /// <summary>
        /// Used when other "action" property values.
        /// </summary>
        Other = 200
    }
}
