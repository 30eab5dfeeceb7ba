/*
 * Exception that RegistryReader throws when a registry subkey cannot be opened.
 */
using Gardalor;
using Microsoft.Win32;

internal class RegistryKeyNotFoundException : GardalorException
{
    public RegistryKeyNotFoundException(string message) : base(message) { }
}
