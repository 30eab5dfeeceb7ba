using System;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Action_
{
    /// <summary>
    /// A scenario action a plug-in brings (registered with IPluginHost.RegisterExternalAction, known by its type's
    /// GUID): its settings are kept with it (serialized), and it is run with the event that set it off.
    /// </summary>
    [Serializable]
    public abstract class ExternalAction
    {
        /// <summary>Whether its settings let it run.</summary>
        public abstract bool IsConfigurated { get; }

        /// <summary>What it does, as the scenario's list shows it.</summary>
        public abstract string Description { get; }

        public abstract void Run(RawEvent rawEvent);
    }

    /// <summary>Where an action runs: on the computer whose program set it off, on the server, or on the host that runs it (the server's internal actions).</summary>
    public enum ActionTarget
    {
        CurrentComputer,
        Server,
        LocalHost
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionTargetHostAttribute : Attribute
    {
        public ActionTargetHostAttribute(ActionTarget target)
        {
            Target = target;
        }

        public ActionTarget Target { get; private set; }
    }

    /// <summary>The localization key of the action's name in the scenarios' lists.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionGUILocalizedNameAttribute : Attribute
    {
        public ActionGUILocalizedNameAttribute(string localizationKey)
        {
            LocalizationKey = localizationKey;
        }

        public string LocalizationKey { get; private set; }
    }
}

namespace Gardalor.GUI.Action_
{
    using System;

    /// <summary>Marks a control as the settings control of the action type (the client's scenario editor shows it).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterSettingsControlAttribute : Attribute
    {
        public RegisterSettingsControlAttribute(Type actionType)
        {
            ActionType = actionType;
        }

        public Type ActionType { get; private set; }
    }
}
