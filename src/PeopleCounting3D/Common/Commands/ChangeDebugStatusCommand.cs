/*
 * Serializable command carrying one flag that says whether debug mode should be switched on or
 * off.
 */
namespace PeopleCounting3D.Common.Commands
{
    using System;

    [Serializable]
    [GardalorSerializable]
    public sealed class ChangeDebugStatusCommand
    {
        public readonly bool IsDebugEnabled;

        public ChangeDebugStatusCommand(bool isDebugEnabled)
        {
            IsDebugEnabled = isDebugEnabled;
        }
    }
}
