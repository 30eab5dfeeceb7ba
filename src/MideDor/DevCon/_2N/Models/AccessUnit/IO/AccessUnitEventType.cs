/*
 * Internal access unit event kinds; zero, the default value, is CardEntered.
 */
namespace MideDor.DevCon._2N.Models.AccessUnit.IO
{
    internal enum AccessUnitEventType
    {
        CardEntered = 0,
        UserAuthenticated = 1,
    }
}
