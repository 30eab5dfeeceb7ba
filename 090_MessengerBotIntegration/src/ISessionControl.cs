/*
 * Service contract with a paired Open and Close for a session.
 */
using Gardalor;

internal interface ISessionControl : IService
{
    void Open();

    void Close();
}
