/// <summary>
/// Contract for an action that is run through its parameterless Execute method.
/// </summary>
internal interface IStartupAction
{
    void Execute();
}
