/*
 * Wires the shared AuthMessageInspector and an OnvifServerErrorHandler into the server-side
 * dispatcher, so thrown auth errors become ONVIF fault replies. When the body-action flag is set,
 * it also installs BodyActionOperationSelector and rebuilds the contract filter.
 */
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

internal class DigestAuthEndpointBehavior : IEndpointBehavior
{
    private readonly AuthMessageInspector _messageInspector;
    private readonly bool _useBodyActionSelector;

    public DigestAuthEndpointBehavior(AuthMessageInspector messageInspector, bool useBodyActionSelector) {
        _messageInspector = messageInspector;
        _useBodyActionSelector = useBodyActionSelector;
    }

    public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) {
        endpointDispatcher.DispatchRuntime.MessageInspectors.Add(_messageInspector);
        var errorHandler = new OnvifServerErrorHandler();
        endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(errorHandler);

        if (!_useBodyActionSelector) {
            return;
        }

        var operationSelector = new BodyActionOperationSelector();
        endpointDispatcher.DispatchRuntime.OperationSelector = operationSelector;

        var actionFilter = endpointDispatcher.ContractFilter as ActionMessageFilter;
        if (actionFilter == null) {
            return;
        }

        // The actions of an existing ActionMessageFilter are copied into an
        // ActionOrEmptyMessageFilter. A filter of any other type is left in place, though the
        // selector has already been replaced.
        string[] actions = actionFilter.Actions.ToArray();
        endpointDispatcher.ContractFilter = new ActionOrEmptyMessageFilter(actions);
    }

    /// <summary>
    /// Validation, binding parameters and client-side behavior are left empty, so this behavior
    /// touches only dispatch.
    /// </summary>
    public void Validate(ServiceEndpoint endpoint) {
    }

    public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) {
    }

    public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) {
    }
}
