/*
 * Lists configuring roles with fixed values 0, 1 and 2, so reordering keeps their numbers.
 */
namespace ConfigStorage.Rest.Configure.Objects.System
{
    internal enum ConfiguringType
    {
        SeniorAdmin = 0,
        JuniorAdmin = 1,
        Operator = 2
    }

}
