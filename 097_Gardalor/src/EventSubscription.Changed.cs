/// <summary>
/// The handlers of the session's Changed event (EventSubscription.cs adds and removes them without locks).
/// </summary>
internal partial class EventSubscription
{
 private System.Action _changed;
}
