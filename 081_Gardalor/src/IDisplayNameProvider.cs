/// <summary>
/// Declares a single method that returns a display name string.
/// </summary>
internal interface IDisplayNameProvider
{
    string GetDisplayName();
}
