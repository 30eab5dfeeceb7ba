using System;

namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// The command a web-socket command processor serves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class CommandTypeAttribute : Attribute
    {
        public CommandTypeAttribute(CommandType commandType)
        {
            CommandType = commandType;
        }

        public CommandType CommandType { get; private set; }
    }
}
