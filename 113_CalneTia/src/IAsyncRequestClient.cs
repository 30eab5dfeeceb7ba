/*
 * Contract for sending string content asynchronously and getting a string reply.
 */
using System.Threading.Tasks;

public interface IAsyncRequestClient
{
    Task<string> SendRequestAsync(string content);
}
