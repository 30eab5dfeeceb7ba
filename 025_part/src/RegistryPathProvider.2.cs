/*
 * Returns one constant registry key path under SOFTWARE, and no registry access happens here.
 */
using OnVif;
using Server;
using Macroscop;
using Gardalor;

public class RegistryPathProvider : 
    IRegistryPathProvider,
    IService
{
    // *******************************************************************************************************
    // UPDATER CONSTANTS
    // *******************************************************************************************************

    /// <summary>Registry path for updater settings</summary>
    public string RegistryPath()
    {
        // The @ verbatim literal keeps each backslash as written, with no escaping.
        return @"SOFTWARE\Macroscop\MacroscopClientUpdate_Ultra";
    }
}
