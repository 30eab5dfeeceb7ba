/*
 * Lists the configuring roles: senior admin, junior admin and operator.
 */
namespace ConfigStorage.Rest.Configure.Objects.System
{
  internal enum ConfiguringType
  {
    SeniorAdmin = 0,
    JuniorAdmin = 1,
    Operator = 2,
  }
}
