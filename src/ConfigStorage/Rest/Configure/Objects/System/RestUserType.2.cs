/*
 * Lists the REST user kinds: Standart, ActiveDirectory and Union.
 */
namespace ConfigStorage.Rest.Configure.Objects.System
{
  internal enum RestUserType
  {
    Standart = 0,
    ActiveDirectory = 1,
    Union = 2,
  }
}
