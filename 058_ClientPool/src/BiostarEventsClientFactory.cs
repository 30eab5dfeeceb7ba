using System.Threading;
using System.Threading.Tasks;
using CommonTools.Tools.SharedResource;

internal class BiostarEventsClientFactory : 
    IResourceFactory<BiostarEventsClient, CalneTia.Settings.BiostarGeneralSettings>
  {
    /// <summary>
    /// Creation is synchronous and ignores the token, and the finished client is wrapped in a
    /// completed task.
    /// </summary>
    public Task<BiostarEventsClient> CreateResourceAsync(
      CalneTia.Settings.BiostarGeneralSettings settings,
      CancellationToken cancellationToken)
    {
      BiostarClientConfig clientConfig = new BiostarClientConfig(settings);
      BiostarEventsClient client = new BiostarEventsClient(clientConfig);
      return Task.FromResult<BiostarEventsClient>(client);
    }
  }
