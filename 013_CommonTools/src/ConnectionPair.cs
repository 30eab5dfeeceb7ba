using System;
using System.Threading;
using Gardalor.Util;

/// <summary>
/// Represents two connections for the replication action.
/// </summary>
internal class ConnectionPair : IDisposable
{
    /// <summary>
    /// The constant time interval between connect tries.
    /// </summary>
    private const int RetryInterval = 2000;

    /// <summary>
    /// Indicates whether the object has been disposed.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Represents the primary connection.
    /// </summary>
    private readonly ISession primary;

    /// <summary>
    /// Represents the secondary connection.
    /// </summary>
    private readonly ISession secondary;

    /// <summary>
    /// Initializes a new instance of the `ConnectionPair` class.
    /// </summary>
    /// <param name="connData1">The first `ISession` instance.</param>
    /// <param name="connData2">The second `ISession` instance.</param>
    public ConnectionPair(ISession connData1, ISession connData2)
    {
        primary = connData1;
        secondary = connData2;
    }

    /// <summary>
    /// Returns the session associated with the first repository.
    /// </summary>
    public ISession Primary => primary;

    /// <summary>
    /// Immutable property that returns the secondary connection data.
    /// </summary>
    public ISession Secondary => secondary;

    /// <summary>
    /// Gets a value indicating whether the connection is currently open.
    /// </summary>
    /// <remarks>
    /// The connection is considered to be open if both the Primary and Secondary sessions are open.
    /// </remarks>
    /// <returns>true if the connection is open, otherwise false.</returns>
    public bool IsConnected => Primary.IsOpen && Secondary.IsOpen;

    /// <summary>
    /// Disposes of the resources used by the object.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
            return;

        disposed = true;

        this.CloseConnections();

        Primary.Dispose();
        Secondary.Dispose();
    }

    /// <summary>
    /// Connects to the database with the specified timeout and cancellation token.
    /// </summary>
    /// <param name="timeOut">The timeout value in milliseconds.</param>
    /// <param name="cancellationToken">The cancellation token to use for cancellation.</param>
    /// <returns>True if the connection was successful; otherwise, false.</returns>
    public bool WaitForConnection(int timeOut, CancellationToken cancellationToken)
    {
        // If both sessions are already open, no retry loop runs and the timeout is not used.
        if (IsConnected)
            return true;

        return TryConnect(cancellationToken, timeOut);
    }

    /// <summary>
    /// Attempts to establish a connection with the specified timeout and cancellation token.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token used to cancel the connection attempt.</param>
    /// <param name="connectTimeout">The connect timeout, specified in milliseconds.</param>
    /// <returns>True if the connection is established; otherwise, false.</returns>
    private bool TryConnect(CancellationToken cancellationToken, int connectTimeout)
    {
        // If cancellation is already requested, the loop never runs and false is returned without
        // trying to connect.
        bool result = default;
        
        var startTime = DateTime.UtcNow;

        while (!cancellationToken.IsCancellationRequested)
        {
            result = TryConnect();
            // The timeout is checked only after an attempt, so at least one attempt is made even
            // with a zero timeout, and the last one may end past the limit.
            if (result || IsTimedOut(connectTimeout, startTime))
                break;

            // Each failed attempt waits 2000 ms; with a 10000 ms timeout that allows roughly five
            // or six attempts, plus the time the opens themselves take.
            ThreadUtils.SleepSmart(RetryInterval);
        }

        return result;
    }

    /// <summary>
    /// Connects to the database.
    /// </summary>
    /// <returns>True if connection is successful, false otherwise.</returns>
    private bool TryConnect()
    {
        // Try to connect to the second repository
        if (!Secondary.IsOpen)
        {
            // A session that reports closed is closed explicitly before reopening, so a half-open
            // session is reset first.
            Secondary.Close();

            // If connection is not successful, return false
            if (!Secondary.TryOpen())
                return false;
        }

        // Try to connect to the first repository
        if (!Primary.IsOpen)
        {
            Primary.Close();

            if (!Primary.TryOpen())
                return false;
        }

        // Check if both repositories are connected
        return Secondary.IsOpen && Primary.IsOpen;
    }

    /// <summary>
    /// Closes both connections.
    /// </summary>
    private void CloseConnections()
    {
        Secondary.Close();
        Primary.Close();
    }

    /// <summary>
    /// Determines whether the specified timeout has expired since the start time.
    /// </summary>
    /// <param name="timeOut">The timeout value in milliseconds.</param>
    /// <param name="startTime">The start time.</param>
    /// <returns>True if the timeout has expired since the start time; otherwise, false.</returns>
    private bool IsTimedOut(int timeOut, DateTime startTime)
    {
        var passTime = DateTime.UtcNow - startTime;
        // Duration makes the elapsed time positive, so a backward clock change still counts toward
        // the timeout instead of going negative.
        passTime = passTime.Duration();

        // Only strictly more than the timeout counts as expired.
        return passTime.TotalMilliseconds > (double) timeOut;
    }
}
