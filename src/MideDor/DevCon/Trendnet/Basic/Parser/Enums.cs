using System;


namespace MideDor.DevCon.Trendnet.Basic.Parser
{
    /// <summary>
    /// Main or pattern. Describe what is to be parsed.
    /// </summary>
    public enum ParserType
    {
        /// <summary>
        /// Main parser.
        /// </summary>
        Main = 1,
        /// <summary>
        /// Pattern parser.
        /// </summary>
        Pattern = 2
    }

    /// <summary>
    /// Type of end found in data
    /// </summary>
    public enum IncomingBorder
    {
        /// <summary>
        /// No borders.
        /// </summary>
        NoBorders,
        /// <summary>
        /// End of head found.
        /// </summary>
        First,
        /// <summary>
        /// End of body found.
        /// </summary>
        Last,
        /// <summary>
        /// Both end of head and end of body found. Or full packet.
        /// </summary>
        Both
    }
}
