/*
 * Unless a feature flag disables the decoding server, a background loop tries every five seconds
 * to create or open a named global mutex through MutexFactory, stopping at the first success. The
 * handle it gets is kept in _mutex until Dispose cancels the loop and closes that handle. The loop
 * and Dispose share the cancellation token, and the handle is swapped with Interlocked, so a
 * handle stored after Dispose has run is closed by the loop. Exceptions are logged, not thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

internal class EmbeddedServerMutexWatcher : IDisposable
{
    private const     int                 RetryDelayMilliseconds = 5_000;
    private           Mutex               _mutex;
    private readonly  CancellationTokenSource _cancellation  = new CancellationTokenSource();

    public EmbeddedServerMutexWatcher()
    {
        if ( !global::FeatureFlags.IsDecodingServerDisabled() )
        {
            // The task is not stored; the loop logs its own exceptions, so none reach the
            // constructor's caller.
            Task.Run( RunWaitLoop );
        }
    }

    public void Dispose()
    {
        // Cancel first so the loop stops retrying and closes any handle it stores after this
        // point.
        _cancellation.Cancel();

        try
        {
            _mutex?.Dispose();
        }
        catch ( Exception ex )
        {
            global::ErrorLogger.LogException( ex, "Ошибка при закрытии мютекса, который отвечает за встроенный сервер декодирования" );
        }
    }

    private async Task WaitForMutexAsync()
    {
        try
        {
            while ( !_cancellation.Token.IsCancellationRequested )
            {
                if ( TryOpenMutex( out var mutex ) )
                {
                    Interlocked.Exchange( ref _mutex, mutex );

                    // Dispose may already have run and seen no handle; close it here in that case.
                    if ( _cancellation.Token.IsCancellationRequested )
                    {
                        Interlocked.Exchange( ref _mutex, null )?.Dispose();
                    }

                    break;
                }

                // Cancelling the token throws OperationCanceledException from this delay, which
                // ends the loop without logging.
                await Task.Delay(
                                 RetryDelayMilliseconds,
                                 _cancellation.Token )
                          .ConfigureAwait( false );
            }
        }
        catch ( OperationCanceledException ) { /* ignored */ }
        catch ( Exception ex ) { global::ErrorLogger.LogException( ex, "Непредвиденная ошибка в функции ожидания открытия мютекса встроенного сервера декодирования." ); }
    }

    private static bool
        TryOpenMutex( out Mutex mutex )
    {
        // Set first because an out parameter must be assigned before the catch returns false.
        mutex = null;

        try
        {
            mutex = MutexFactory.GetInstance()
                                            .GetProvider()
                                            .CreateMutex( @"Global\DecodingServerEmbeddedMutex", out _ );

            return true;
        }
        catch ( Exception ex )
        {
            global::ErrorLogger.LogException( ex, "Ошибка при открытии мютекса, который отвечает за встроенный сервер декодирования." );

            return false;
        }
    }

    private Task RunWaitLoop()
    {
        return WaitForMutexAsync();
    }
}
