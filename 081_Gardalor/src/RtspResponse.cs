/// <summary>
/// Declares Serialize, which derived responses override to produce their text.
/// </summary>
internal abstract class RtspResponse
{
    #region Abstract Methods

    public abstract string Serialize();

    #endregion Abstract Methods
}
