/*
 * Declares an object that processes a request asynchronously, taking no arguments.
 */
using System.Threading.Tasks;

public interface IRequestProcessor
{
    Task ProcessRequestAsync();
}
