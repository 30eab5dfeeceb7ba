    /// <summary>
    /// Holds a pair of query prefixes for setting and getting values; the private constructor
    /// limits it to the legacy and camera pairs.
    /// </summary>
    internal struct CommandSet
    {
        public readonly string SetPrefix;
        public readonly string GetPrefix;
        public static readonly CommandSet LegacyCommands = new CommandSet("set?", "get?");
        public static readonly CommandSet CameraCommands = new CommandSet("camset?", "camget?");
        private CommandSet(string setPrefix, string getPrefix)
        {
            SetPrefix = setPrefix;
            GetPrefix = getPrefix;
        }
    }
