namespace MideDor.DevCon.Apexis.Basic.Parser
{
    /// <summary>
    /// Поведение парсера.
    /// </summary>
    public enum ParserType
    {
        /// <summary>
        /// Numbering starts at 1, so default(ParserType) is not a named value.
        /// </summary>
        Main = 1,
        Pattern = 2
    }
}
