/*
 * Declares an asynchronous service contract for sending cloud HTTP requests by URL and method,
 * each cancellable, with an optional body that defaults to null.
 */
using Gardalor.Action_;
using Gardalor.CloudIntegration;
using System.Threading;
using System.Threading.Tasks;

public interface ICloudRequestExecutor : Gardalor.IService
{
    Task<CloudResponseBase> ExecuteRequestAsync(Gardalor.CloudIntegration.CloudAccountCredentials credentials, string requestUrl, HttpRequestMethod method, CancellationToken token, object body = null);
    Task<CloudResponse<T>> ExecuteRequestAsync<T>(Gardalor.CloudIntegration.CloudAccountCredentials credentials, string requestUrl, HttpRequestMethod method, CancellationToken token, object body = null);
    /// <summary>
    /// This typed overload is the only one that takes no credentials argument.
    /// </summary>
    Task<CloudResponse<T>> ExecuteRequestAsync<T>(string requestUrl, HttpRequestMethod method, CancellationToken token, object body = null);
}
