/*
 * Hosts the ISubscriptionManager service for a single subscription. Renew moves the ExpiryTimer's
 * deadline. Unsubscribe schedules CloseAsync to run after the current operation. OpenAsync builds
 * and opens the service host. CloseAsync disposes the timer and closes the host, aborting it if
 * closing fails.
 */
using System;
using System.Threading.Tasks;
using System.ServiceModel;
using Gardalor.ClientServer.Onvif.ServiceReferences.Event;

internal abstract class SubscriptionManagerBase : ISubscriptionManager,
	IAsyncClosable
{
	protected readonly ExpiryTimer TerminationTimer;

	private System.ServiceModel.ServiceHost _serviceHost;

	protected SubscriptionManagerBase(DateTime initialTerminationTimeUtc)
	{
		long terminationTicks = initialTerminationTimeUtc.Ticks;
		TerminationTimer = new ExpiryTimer(this, terminationTicks);
	}

	RenewResponse1 ISubscriptionManager.Renew(RenewRequest request)
	{
		// A missing Renew body or an empty TerminationTime is rejected, because no termination
		// time would mean a subscription that never ends.
		if (string.IsNullOrEmpty(request.Renew?.TerminationTime))
		{
			throw new ArgumentException("Cannot renew subscription with infinite duration.");
		}

		DateTime terminationTime = OnvifTimeParser.ParseDateTimeOrDuration(request.Renew.TerminationTime);
		// The parsed time is passed to the timer as ticks and echoed back in the response.
		TerminationTimer.Reschedule(terminationTime.Ticks);
		return new RenewResponse1(new RenewResponse
		{
			CurrentTimeSpecified = true,
			CurrentTime = DateTime.UtcNow,
			TerminationTime = terminationTime
		});
	}

	UnsubscribeResponse1 ISubscriptionManager.Unsubscribe(UnsubscribeRequest request)
	{
		// Closing is deferred until the operation completes, so the Unsubscribe response is sent
		// before the host shuts down.
		OperationContextExtensions.ExecuteOnOperationCompleted(OperationContext.Current, CloseAsync);
		return new UnsubscribeResponse1(new UnsubscribeResponse());
	}

	Task IAsyncClosable.CloseAsync()
	{
		return CloseAsync();
	}

	public virtual async Task OpenAsync(string address, string path)
	{
		// Failures are logged and rethrown, so callers awaiting this see an open error.
		try
		{
			_serviceHost = CreateServiceHost(address, path);
			// FromAsync turns the host's Begin/End open pair into an awaitable Task.
			await Task.Factory.FromAsync(_serviceHost.BeginOpen, _serviceHost.EndOpen, null);
		}
		catch (Exception ex)
		{
			ServerErrorLog.LogInfoWithException(ex, "Failed to open ONVIF events Subscription Manager");
			// The ?. operator covers the case where CreateServiceHost threw before the field was
			// assigned.
			_serviceHost?.Abort();
			throw;
		}
	}

	protected virtual System.ServiceModel.ServiceHost CreateServiceHost(string address, string path)
	{
		Type contractType = typeof(ISubscriptionManager);
		return OnvifServiceHostFactory.CreateSingleTypeHost(this, contractType, address, path, OnvifConstants.Soap12WsAddressing10Version);
	}

	protected virtual async Task CloseAsync()
	{
		// The timer is disposed first, so it cannot fire while the host is closing.
		TerminationTimer.Dispose();
		try
		{
			// If OpenAsync never assigned the host, the null dereference here lands in the catch,
			// and the ?. on Abort then skips the call.
			await Task.Factory.FromAsync(_serviceHost.BeginClose, _serviceHost.EndClose, null);
		}
		catch (Exception ex)
		{
			ServerErrorLog.LogInfoWithException(ex, "Failed to close ONVIF events Subscription Manager, aborting instead");
			_serviceHost?.Abort();
		}
	}
}
