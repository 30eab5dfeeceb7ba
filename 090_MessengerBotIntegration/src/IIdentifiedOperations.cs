/*
 * Declares an internal service whose asynchronous start and stop operations each take a Guid.
 */
using System;
using System.Threading.Tasks;

internal interface IIdentifiedOperations : Gardalor.IService
{
    Task StartById(Guid id);
    Task StopById(Guid id);
}
