/*
 * Lists three REST user types, numbered implicitly 0 to 2 in declaration order.
 */
namespace ConfigStorage.Rest.Configure.Objects.System
{
    internal enum RestUserType
    {
        Standart,
        ActiveDirectory,
        Union
    }
}
