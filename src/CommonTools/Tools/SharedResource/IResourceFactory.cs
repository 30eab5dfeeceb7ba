/*
 * Defines an asynchronous factory that creates a disposable resource from given settings and
 * honors cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CommonTools.Tools.SharedResource
{
    /// <summary>
    /// Contravariant settings let a factory taking base settings serve derived settings too.
    /// </summary>
    public interface IResourceFactory<TResourceType, in TSettingsType>
        where TResourceType : IDisposable
    {
        Task<TResourceType> CreateResourceAsync(TSettingsType settings, CancellationToken cancellationToken);
    }
}
