/*
 * Sorts errors into authentication, corruption or any other failure.
 */
namespace ConfigStorage.SingleServer
{
  internal enum ExceptionTypes
  {
    AuthException = 0,
    CorruptedException = 1,
    OtherException = 2,
  }
}
