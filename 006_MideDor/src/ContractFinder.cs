/*
 * Repeatedly runs WS-Discovery finds for one contract type over UDP multicast until cancelled, and
 * raises each progress result again as this object's own event. The constructor fixes the find
 * criteria. FindAsync starts a long-running task that opens one discovery client, issues a find,
 * and then waits for that find to complete or for cancellation before it issues the next.
 * CreateDiscoveryClient puts a multicast binding element first in the UDP endpoint's binding when
 * that binding is a custom binding. An exception inside the loop is logged and ends the task.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;

/// <summary>
/// Циклический поиск устройств по WS-Discovery для заданного типа контракта
/// </summary>
internal class ContractFinder
{
	private readonly FindCriteria criteria;

	public event EventHandler<FindProgressChangedEventArgs> FindProgressChanged;

	public ContractFinder(XmlQualifiedName contractTypeName)
	{
		// The result count is at its maximum, so a single find ends on the platform's default
		// duration rather than on a result count.
		criteria = new FindCriteria
		{
			MaxResults = int.MaxValue,
			Duration = new FindCriteria().Duration
		};
		criteria.ContractTypeNames.Add(contractTypeName);
	}

	public Task FindAsync(CancellationToken cancellationToken)
	{
		return Task.Factory.StartNew(delegate
		{
			try
			{
				// Auto-reset, so each FindCompleted releases one wait and the loop issues exactly
				// one new find per completed find.
				var aresetevent = new AutoResetEvent(initialState: false);
				using (var discoveryClient = CreateDiscoveryClient())
				{
					discoveryClient.FindProgressChanged += OnFindProgressChanged;
					discoveryClient.FindCompleted += delegate
					{
						aresetevent.Set();
					};
					using (new OperationContextScope(discoveryClient.InnerChannel))
					{
						OperationContext.Current.OutgoingMessageHeaders.MessageId = new UniqueId(string.Format("uuid:{0}", Guid.NewGuid()));
						while (!cancellationToken.IsCancellationRequested)
						{
							discoveryClient.FindAsync(criteria);
							// Waiting on the token's handle as well lets cancellation end the wait
							// without waiting for the current find to finish; the loop condition
							// then exits.
							WaitHandle.WaitAny(new WaitHandle[]
							{
								cancellationToken.WaitHandle,
								aresetevent
							});
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.WriteExceptionInfo(ex, "Произошла ошибка при поиске устройств методом DiscoveryClient");
			}
		}, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
	}

	private static DiscoveryClient CreateDiscoveryClient()
	{
		var udpdiscoveryEndpoint = new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005);
		CustomBinding customBinding = udpdiscoveryEndpoint.Binding as CustomBinding;
		if (customBinding != null)
		{
			customBinding.Elements.Insert(0, new MulticastBindingElement(isMulticast: true));
		}
		return new DiscoveryClient(udpdiscoveryEndpoint);
	}

	protected void OnFindProgressChanged(object sender, FindProgressChangedEventArgs e)
	{
		EventHandler<FindProgressChangedEventArgs> eventHandler = this.FindProgressChanged;
		if (eventHandler != null)
		{
			eventHandler(this, e);
		}
	}
}
