using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// Which of a server's subsystems are overloaded, as the server reports it in its server info.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class SubSystemStates
    {
        public bool AnalyseSystemOverload { get; set; }

        public bool ArchiveOverload { get; set; }

        public bool ClientServerOverload { get; set; }
    }
}
