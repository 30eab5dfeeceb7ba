/*
 * Builds the ordered list of thinning rules for a channel from its configuration. When thinning is
 * disabled globally or turned off for the channel, the plan holds a single disabled rule spanning
 * the channel's minimum to maximum archive depth. Otherwise layer 0 is a disabled rule whose depth
 * bounds both equal the minimum depth. Layer 1 follows, and layer 2 is added only when it is
 * explicitly enabled. Rules wraps the live list, so later AddRule calls are visible through it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Gardalor.Config;
using Gardalor.NewArchive;

public class ThinningPlan
{
    private readonly List<ThinningRule> _rules;

    public IReadOnlyCollection<ThinningRule> Rules =>
        new ReadOnlyCollection<ThinningRule>(_rules);

    public ThinningPlan()
    {
        _rules = new List<ThinningRule>();
    }

    public void AddRule(ThinningRule thinningRuleInfo)
    {
        _rules.Add(thinningRuleInfo);
    }

    public static ThinningPlan GetThinningsPlanForChannel(SecChannel chDef, DisabledFeatures disabledFeaturesInfo)
    {
        var result = new ThinningPlan();
        if (disabledFeaturesInfo.IsArchiveThinningDisabled() || IsArchiveThinningsTurnOff(chDef))
        {
            var deepnessDescription = new PointD(
                chDef.ArchiveMinDeepnessInDays,
                chDef.ArchiveMaxDeepnessInDays);
            var precessingDescription = ThinningLayer.Disabled;
            result.AddRule(new ThinningRule(precessingDescription, deepnessDescription));

            return result;
        }

        // Non-null here, because null settings make IsArchiveThinningsTurnOff return true, and the
        // method returns above.
        var thinningsSettings = chDef.ArchiveThinningSettings;

        //добавляем слой 0
        var layer0DeepnessDescription = new PointD(
            chDef.ArchiveMinDeepnessInDays,
            chDef.ArchiveMinDeepnessInDays);
        var layer0PrecessingDescription = ThinningLayer.Disabled;
        result.AddRule(
            new ThinningRule(
                layer0PrecessingDescription,
                layer0DeepnessDescription));

        //добавляем слой 1
        var layer1DeepnessDescription = new PointD(
            thinningsSettings.Layer1.MinDeepnessInDays,
            thinningsSettings.Layer1.MaxDeepnessInDays);
        // Layer 1 is added even when it is disabled, since reaching this point needs only one of
        // the two layers enabled. Comparing with true makes a null flag count as disabled.
        var layer1PrecessingDescription = new ThinningLayer(
            layerEnabled: thinningsSettings.Layer1.LayerEnabled == true,
            layerNumber: 1,
            requiredFps: thinningsSettings.Layer1.RequiredFps);
        result.AddRule(
            new ThinningRule(
                layer1PrecessingDescription,
                layer1DeepnessDescription));

        // если второй уровень не включен - возвращаем результат
        if (thinningsSettings.Layer2.LayerEnabled != true)
        {
            // Example: layer 1 enabled and layer 2 off gives two rules, for layer 0 and layer 1.
            return result;
        }

        // добавляем слой 2
        var layer2DeepnessDescription = new PointD(
            thinningsSettings.Layer2.MinDeepnessInDays,
            thinningsSettings.Layer2.MaxDeepnessInDays);
        // layerEnabled can be fixed to true because the check above has already returned when
        // layer 2 is not enabled.
        var layer2PrecessingDescription = new ThinningLayer(
            layerEnabled: true,
            layerNumber: 2,
            requiredFps: thinningsSettings.Layer2.RequiredFps);
        result.AddRule(
            new ThinningRule(
                layer2PrecessingDescription,
                layer2DeepnessDescription));

        return result;
    }

    private static bool IsArchiveThinningsTurnOff(SecChannel secChannel)
    {
        var thSettings = secChannel.ArchiveThinningSettings;
        if (thSettings == null)
        {
            return true;
        }

        // Thinning counts as turned off only when neither layer is enabled; one enabled layer is
        // enough to build the layered plan.
        bool firstLayerIsNotEnabled = thSettings.Layer1.LayerEnabled != true;
        bool secondLayerIsNotEnabled = thSettings.Layer2.LayerEnabled != true;

        return firstLayerIsNotEnabled && secondLayerIsNotEnabled;
    }
}
