/*
 * Exception carrying a message, thrown by BvtClient.ParseUserId when a login reply holds no user
 * id.
 */
using System;

internal class BvtAuthException : Exception
{
    public BvtAuthException(string message) : base(message)
    {
    }
}
