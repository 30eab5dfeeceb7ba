/*
 * Declares the delegate signature for thread work receiving a ThreadArgs value.
 */
namespace IxviRo.Common
{
    internal delegate void ThreadWorkFunc(ThreadArgs threadArgs);
}
