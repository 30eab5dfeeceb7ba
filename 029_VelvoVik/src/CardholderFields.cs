// The cardholder's custom fields and door permission set as its REST reply carries them (Cardholder.2.cs); no caller
// reads their contents.
internal class IdValue
{
}

internal class UserPermissions
{
}
