/*
 * Builds the ordered thinning rules for a channel from its settings. A main rule with the disabled
 * layer always comes first. Rules for layer 1 and then layer 2 follow when those layers are
 * enabled and archive thinning is not turned off. CallbackPair only holds two actions.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;

// прореживание
public class ThinningPlan
{
    public IReadOnlyCollection<ThinningRule> Rules
    {
        get { return _rules.AsReadOnly(); }
    }

    public void AddRule(ThinningRule a)
    {
        _rules.Add(a);
    }

    public static ThinningPlan GetThinningsPlanForChannel(SecChannel chDef, DisabledFeatures disabledFeaturesInfo)
    {
        ThinningPlan result = new ThinningPlan();

        var s = chDef.ArchiveThinningSettings;

        var nullFps = ThinningLayer.Disabled;
        // Each span runs from where the next enabled layer ends up to the channel's max deepness.
        // With layer 1 enabled at 7 days and a max deepness of 30, the main span is (7, 30).
        var mainSpan = new Point2D(s != null && s.Layer1.LayerEnabled ? s.Layer1.MaxDeepnessInDays : chDef.ArchiveMinDeepnessInDays, chDef.ArchiveMaxDeepnessInDays);
        var mainRule = new ThinningRule(nullFps, mainSpan);
        result.AddRule(mainRule);

        // Only the main rule is returned here, but its span still starts at layer 1's deepness
        // when that layer is enabled.
        if (disabledFeaturesInfo.IsArchivingThinningDisabled()) return result;

        if (s != null && s.Layer1.LayerEnabled)
        {
            var layer = s.Layer1;
            var fps = new ThinningLayer(true, 1, layer.RequiredFps);
            var span = new Point2D(s.Layer2.LayerEnabled ? s.Layer2.MaxDeepnessInDays : chDef.ArchiveMinDeepnessInDays, chDef.ArchiveMaxDeepnessInDays);
            var rule = new ThinningRule(fps, span);
            result.AddRule(rule);

            if (s.Layer2.LayerEnabled)
            {
                var layerB = s.Layer2;
                var fpsB = new ThinningLayer(true, 2, layerB.RequiredFps);
                // Layer 2 has no deeper layer after it, so its span starts at the channel's
                // minimum deepness.
                var spanB = new Point2D(chDef.ArchiveMinDeepnessInDays, chDef.ArchiveMaxDeepnessInDays);
                var ruleB = new ThinningRule(fpsB, spanB);
                result.AddRule(ruleB);
            }
        }

        return result;
    }

    readonly List<ThinningRule> _rules = new List<ThinningRule>();
}

public class CallbackPair
{
    public readonly Action FirstAction;
    public readonly Action SecondAction;

    public CallbackPair(Action a, Action b)
    {
        FirstAction = a;
        SecondAction = b;
    }
}
