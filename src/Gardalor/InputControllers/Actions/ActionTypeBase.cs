namespace Gardalor.InputControllers.Actions
{
    /// <summary>
    /// What an input of a device does in the client (turn the camera, call a preset, step the archive, ...), with the
    /// number or switch the action takes.
    /// </summary>
    public abstract class ActionTypeBase
    {
        protected ActionTypeBase(object parameter = null)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }
    }

    public class MoveLeftActionType : ActionTypeBase { }
    public class MoveRightActionType : ActionTypeBase { }
    public class MoveUpActionType : ActionTypeBase { }
    public class MoveDownActionType : ActionTypeBase { }
    public class ZoomInActionType : ActionTypeBase { }
    public class ZoomOutActionType : ActionTypeBase { }
    public class FocusNearActionType : ActionTypeBase { }
    public class FocusFarActionType : ActionTypeBase { }
    public class AutoFocusActionType : ActionTypeBase { }
    public class ArchiveStartStopActionType : ActionTypeBase { }
    public class ArchiveNextFrameActionType : ActionTypeBase { }
    public class ArchivePrevFrameActionType : ActionTypeBase { }
    public class PlayArchiveForwardActionType : ActionTypeBase { }
    public class PlayArchiveBackwardActionType : ActionTypeBase { }
    public class SwitchManualRecordActionType : ActionTypeBase { }
    public class FullscreenModeActionType : ActionTypeBase { }
    public class SwitchToExpertModeActionType : ActionTypeBase { }
    public class UserAlarmActionType : ActionTypeBase { }
    public class SwitchChannelModeActionType : ActionTypeBase { }

    /// <summary>Turns the camera to its preset of the given number.</summary>
    public class PresetActionType : ActionTypeBase
    {
        public PresetActionType(int presetNumber) : base(presetNumber) { }
    }

    /// <summary>Makes the preset of the given number a tour.</summary>
    public class SetTourActionType : ActionTypeBase
    {
        public SetTourActionType(int presetNumber) : base(presetNumber) { }
    }

    /// <summary>Switches the maps to the preset of the given number.</summary>
    public class SecMapSwitcherActionType : ActionTypeBase
    {
        public SecMapSwitcherActionType(int presetNumber) : base(presetNumber) { }
    }

    /// <summary>Selects the next channel.</summary>
    public class SelectRightChannelActionType : ActionTypeBase
    {
        public SelectRightChannelActionType(bool parameter) : base(parameter) { }
    }
}
