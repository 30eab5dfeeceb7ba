/// <summary>
/// Fixed English message texts for failures while deleting or synchronizing person and group
/// portions, and for a missing connection; they are constants, not localized strings.
/// </summary>
class SyncErrorMessages
{
    public const string ErrorDeletePersons = "An error occured while delete persons portion";
    public const string ErrorDeleteGroups = "An error occured while delete groups portion";
    public const string ErrorSyncPersons = "An error occured while synchronize persons portion";
    public const string ErrorSyncGroups = "An error occured while synchronize groups portion";
    public const string NoConnection = "No connection";
}
