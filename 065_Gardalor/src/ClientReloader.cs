using System;

/// <summary>
/// Asks the client application to start again (after its info channel to the server broke): the application
/// listens to ReloadRequested.
/// </summary>
public static class ClientReloader
{
    public static event EventHandler ReloadRequested;

    public static void Reload(object sender)
    {
        ReloadRequested?.Invoke(sender, EventArgs.Empty);
    }
}
