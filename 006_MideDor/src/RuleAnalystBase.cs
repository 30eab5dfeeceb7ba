/*
 * Base for analysts that each handle one camera rule: HandleEvent drops any message whose "rule"
 * source item does not equal RuleName, passes the rest to the subclass's ProcessEventInternal and
 * raises AnalystEventReceived with the result.
 */
using System;
using System.Linq;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

internal abstract class RuleAnalystBase
{
    private readonly CgiCommandExecutor _cameraCgiExecutor;
    public event Action<RawEvent> AnalystEventReceived;

    protected ConnectionParameters ConnectionParameters { get; }
    protected CgiCommandExecutor CgiCommandExecutor { get { return _cameraCgiExecutor; } }

    protected abstract string RuleName { get; }

    protected RuleAnalystBase()
    {
    }

    protected RuleAnalystBase(ConnectionParameters connectionParameters, CgiCommandExecutor cgiCommandExecutor)
    {
        _cameraCgiExecutor = cgiCommandExecutor;
        ConnectionParameters = connectionParameters;
    }

    public void HandleEvent(RuleEventMessage eventInfo)
    {
        var ruleNameString = eventInfo.Source.FirstOrDefault(sourceItem => sourceItem.Name.ToLower() == "rule");
        string ruleValue = ruleNameString?.Value;
        // A missing "rule" item gives null, which never equals a non-null RuleName; the item name
        // is compared lowercased, but the value must match exactly.
        if (ruleValue != RuleName) return;

        RawEvent rawEvent = ProcessEventInternal(eventInfo);
        SendAnalystEvent(rawEvent);
    }

    public abstract void LoadAreas();

    protected abstract RawEvent ProcessEventInternal(RuleEventMessage eventInfo);

    private void SendAnalystEvent(RawEvent rawEvent)
    {
        AnalystEventReceived?.Invoke(rawEvent);
    }
}
