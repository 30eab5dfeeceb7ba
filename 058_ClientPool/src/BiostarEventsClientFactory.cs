/*
 * Pool factory that builds a BiostarEventListener over a new WebSocketConnector made from the
 * given general settings. Creation is synchronous, so it returns an already completed task and
 * never checks the cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using CommonTools.Tools.SharedResource;

internal class BiostarEventsClientFactory : 
    IResourceFactory<BiostarEventListener, CalneTia.Settings.BiostarGeneralSettings>
  {
    public Task<BiostarEventListener> CreateResourceAsync(
      CalneTia.Settings.BiostarGeneralSettings settings,
      CancellationToken cancellationToken)
    {
      WebSocketConnector clientConfig = new WebSocketConnector(settings);
      BiostarEventListener client = new BiostarEventListener(clientConfig);
      return Task.FromResult<BiostarEventListener>(client);
    }
  }
