/*
 * Lets an object be closed asynchronously through a task that callers can await.
 */
using System.Threading.Tasks;

internal interface IAsyncClosable
{
  Task CloseAsync();
}
