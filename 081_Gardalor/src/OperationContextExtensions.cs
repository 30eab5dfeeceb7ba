/*
 * Runs asynchronous work once after the current operation completes, and logs any exception
 * instead of letting it escape.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

static class OperationContextExtensions
{
    public static void ExecuteOnOperationCompleted(this OperationContext context, Func<Task> work) {
        EventHandler p = null;
        p = async delegate {
            try {
                // The handler unsubscribes itself first, so the work runs a single time.
                context.OperationCompleted -= p;
                await work().ConfigureAwait(continueOnCapturedContext: false);
            } catch (Exception ex) {
                ServerErrorLog.LogInfoWithException(ex, "Cannot execute task after completing service call processing");
            }
        };
        context.OperationCompleted += p;
    }
}
