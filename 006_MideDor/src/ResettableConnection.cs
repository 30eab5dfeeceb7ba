/*
 * Base for connections that can be torn down and brought back. Each instance registers a pair of
 * callbacks under its connection id in a static registry that all instances share. Derived classes
 * supply the initialize, reinitialize and release steps. Reinitialization runs OnInitialize only
 * when not yet initialized and then always runs OnReinitialized. Deinitialization runs OnRelease
 * only when initialized. Both take the same lock, so the flag and the hooks change together.
 */
using System;
using System.Net;
using Basic.Deprecated;

public abstract class ResettableConnection
{
    #region Variables

    protected string Endpoint;
    protected string Label;
    protected string[] Tags;
    private bool _isInitialised;
    protected Guid ConnectionId;
    /// <summary>
    /// Maps a connection id to its handlers; a later instance built with the same id replaces the
    /// earlier entry.
    /// </summary>
    public static SubStreamExchangePlaceNonStatic<Guid, ReinitializationHandlers> ConnectionRegistry = new SubStreamExchangePlaceNonStatic<Guid, ReinitializationHandlers>();

    #endregion

    protected NetworkCredential Credentials = new NetworkCredential();
    private object _lock = new object();

    #region Methods

    public ResettableConnection(string endpoint, string userName, string password, Guid connectionId)
    {
        Endpoint = endpoint;
        Credentials = new NetworkCredential(userName, password);
        ConnectionId = connectionId;
        // Registration happens in the base constructor, so the registry holds delegates bound to
        // this object before any derived constructor body has run.
        initialiseEntry();
    }

    public void Reinitialization()
    {
        lock (_lock)
        {
            // Example: two calls in a row run OnInitialize once and OnReinitialized twice.
            if (!_isInitialised)
            {
                OnInitialize();
                _isInitialised = true;
            }

            OnReinitialized();
        }
    }

    public void Deinitialization()
    {
        lock (_lock)
        {
            if (_isInitialised)
            {
                OnRelease();
                // Clearing the flag makes the next Reinitialization run OnInitialize again.
                _isInitialised = false;
            }
        }
    }

    private void initialiseEntry()
    {
        try
        {
            // Removing first lets a duplicate id replace the old entry instead of AddIfNotExists
            // keeping it.
            if (ConnectionRegistry.ContainsItem(ConnectionId))
            {
                ConnectionRegistry.RemoveIfExists(ConnectionId);
            }

            ConnectionRegistry.AddIfNotExists(ConnectionId, new ReinitializationHandlers(Reinitialization, Deinitialization));
        }
        catch (Exception ex)
        {
            // Registry errors are logged and swallowed, so construction still succeeds even
            // without a registry entry.
            Logger.WriteExceptionInfo(ex, "1BB5C248-DC54-43C7-B164-AB7C34F88C53");
        }
    }

    public void CleanUp()
    {
        Deinitialization();
    }

    protected abstract void OnReinitialized();
    
    protected abstract void OnRelease();

    protected abstract void OnInitialize();

    #endregion
}

/// <summary>
/// The second constructor argument becomes ReleaseAction and the first becomes ReinitializeAction.
/// </summary>
public class ReinitializationHandlers
{
    public Action ReinitializeAction;
    public Action ReleaseAction;

    public ReinitializationHandlers(Action reinitialize, Action close)
    {
        ReleaseAction = close;
        ReinitializeAction = reinitialize;
    }
}
