/*
 * Declares a single asynchronous close operation that returns a Task to await.
 */
using System.Threading.Tasks;

internal interface IAsyncCloseable
{
    Task CloseAsync();
}
