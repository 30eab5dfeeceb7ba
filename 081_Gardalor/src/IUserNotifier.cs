/*
 * Declares setting a string value for a user identified by Guid.
 */
using System;

internal interface IUserNotifier
{
    void SetUserValue(Guid userId, string value);
}
