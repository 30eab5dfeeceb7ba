/*
 * Border flags for incoming data (none, first, last or both) and a choice between Main and Pattern
 * parsing.
 */
namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public enum IncomingBorder
    {
        NoBorders,
        First,
        Last,
        Both
    }

    /// <summary>
    /// Поведение парсера.
    /// </summary>
    public enum ParserType
    {
        Main = 1,
        Pattern = 2
    }
}
