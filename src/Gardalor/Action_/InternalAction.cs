using System;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Action_
{
    /// <summary>
    /// A scenario action a plug-in brings to the server's own action list (registered through the host's internal
    /// action registration, known by its type's GUID): its settings are kept with it (serialized), and it is run with
    /// the server's event that set it off.
    /// </summary>
    [Serializable]
    public abstract class InternalAction
    {
        /// <summary>What it does, as the scenario's list shows it.</summary>
        public abstract string Description { get; }

        /// <summary>Whether its settings let it run.</summary>
        public abstract bool IsConfigurated { get; }

        /// <summary>Whether it runs the same whatever channel raised the event.</summary>
        public abstract bool IsChannelIndependent { get; }

        public abstract void Run(CoreEvent chEvent);
    }

    /// <summary>The action is run with the event that set it off (a scenario without an event cannot run it).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionNeedsEventArgumentAttribute : Attribute
    {
    }
}

/// <summary>A plug-in host that keeps the internal scenario actions (InternalAction types) the plug-ins register.</summary>
internal interface IInternalActionHost
{
    void RegisterInternalActionType(Type internalActionType);
}
