/*
 * Holds a plan's nodes and derives its start, end and middle times from the first and last entries
 * of the node list, which is created on first access.
 */
using System;
using System.Collections.Generic;

class PlanTimeline
{
    private Guid _planId;
    private List<PlanNode> _nodes;

    internal PlanTimeline(Guid planId)
    {
        _planId = planId;
    }

    internal Guid PlanId
    {
        get
        {
            return _planId;
        }
    }

    internal List<PlanNode> Nodes
    {
        get
        {
            return _nodes ?? (_nodes = new List<PlanNode>());
        }
    }

    internal DateTime StartTime
    {
        get
        {
            // An empty list yields MaxValue here and MinValue for EndTime. The values come from
            // list positions, not from the earliest and latest node times.
            return Nodes.Count > 0 ? Nodes[0].GetTime() : DateTime.MaxValue;
        }
    }

    internal DateTime EndTime
    {
        get
        {
            return Nodes.Count > 0 ? Nodes[Nodes.Count - 1].GetTime() : DateTime.MinValue;
        }
    }

    private TimeSpan CommonSpan
    {
        get
        {
            return EndTime - StartTime;
        }
    }

    internal DateTime MidTime
    {
        get
        {
            return StartTime + TimeSpan.FromMilliseconds(CommonSpan.TotalMilliseconds/2);
        }
    }
}
