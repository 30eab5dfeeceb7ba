/*
 * Lists three exception categories in the SingleServer namespace, numbered implicitly from 0.
 */
namespace ConfigStorage.SingleServer
{
    internal enum ExceptionTypes
    {
        AuthException,
        CorruptedException,
        OtherException
    }
}
