/*
 * Supplies the plans editor's display texts as static properties, each passing a literal key under
 * the "Configurator.PlansEditor" prefix to LocalizationManager.Instance.Translate on every read,
 * with nothing cached. PlansEditor is declared non-partial inside the partial Configurator, so all
 * of its members sit in this one declaration while Configurator can span several files.
 */
namespace Localization.Strings
{ public static partial class Configurator { public static class PlansEditor
{ public static string ButtonAddPlanToolTip => LocalizationManager.Instance.Translate("Configurator.PlansEditor.ButtonAddPlanToolTip");
public static string ButtonAddPlansFolderToolTip => LocalizationManager.Instance.Translate("Configurator.PlansEditor.ButtonAddPlansFolderToolTip");
public static string ButtonDeleteToolTip => LocalizationManager.Instance.Translate("Configurator.PlansEditor.ButtonDeleteToolTip");
public static string LabelPlans => LocalizationManager.Instance.Translate("Configurator.PlansEditor.LabelPlans");
public static string LabelCamerasTree => LocalizationManager.Instance.Translate("Configurator.PlansEditor.LabelCamerasTree");
public static string ButtonSecObjHierarchyToolTip => LocalizationManager.Instance.Translate("Configurator.PlansEditor.ButtonSecObjHierarchyToolTip");
public static string RootPlan => LocalizationManager.Instance.Translate("Configurator.PlansEditor.RootPlan");
/// <summary>
/// QuestDeletePlans and DeletingPlans are separate keys. Which one appears during a deletion, and
/// whether deletion goes ahead, is decided by the caller.
/// </summary>
public static string QuestDeletePlans => LocalizationManager.Instance.Translate("Configurator.PlansEditor.QuestDeletePlans");
public static string DeletingPlans => LocalizationManager.Instance.Translate("Configurator.PlansEditor.DeletingPlans");
/// <summary>
/// The literal uses the same "PLan" casing as the property, so the key matches this exact text.
/// </summary>
public static string AddPLan => LocalizationManager.Instance.Translate("Configurator.PlansEditor.AddPLan");
public static string RenamePlan => LocalizationManager.Instance.Translate("Configurator.PlansEditor.RenamePlan");
public static string SavePlansImage => LocalizationManager.Instance.Translate("Configurator.PlansEditor.SavePlansImage");
public static string DeletePlan => LocalizationManager.Instance.Translate("Configurator.PlansEditor.DeletePlan");
public static string CameraAlreadyOnThePlan => LocalizationManager.Instance.Translate("Configurator.PlansEditor.CameraAlreadyOnThePlan");
public static string NewPlan => LocalizationManager.Instance.Translate("Configurator.PlansEditor.NewPlan");
/// <summary>
/// Each "already added" notice is split into a Text key and a Caption key. Callers showing a
/// message need to read both properties.
/// </summary>
public static string SensorAlreadyAddedText => LocalizationManager.Instance.Translate("Configurator.PlansEditor.SensorAlreadyAddedText");
public static string SensorAlreadyAddedCaption => LocalizationManager.Instance.Translate("Configurator.PlansEditor.SensorAlreadyAddedCaption");

public static string AddRelay => LocalizationManager.Instance.Translate("Configurator.PlansEditor.AddRelay");

public static string RelayAlreadyAddedText => LocalizationManager.Instance.Translate("Configurator.PlansEditor.RelayAlreadyAddedText");

public static string RelayAlreadyAddedCaption => LocalizationManager.Instance.Translate("Configurator.PlansEditor.RelayAlreadyAddedCaption");

public static string PlanInstruction => LocalizationManager.Instance.Translate("Configurator.PlansEditor.PlanInstruction");

public static string OpenPlans => LocalizationManager.Instance.Translate("Configurator.PlansEditor.OpenPlans");

public static string InstructionName => LocalizationManager.Instance.Translate("Configurator.PlansEditor.InstructionName");

public static string DefaultSearchPlanText => LocalizationManager.Instance.Translate("Configurator.PlansEditor.DefaultSearchPlanText");
/// <summary>
/// Both class bodies close on this line, so a new property must go before these braces to stay
/// inside PlansEditor and Configurator.
/// </summary>
public static string NoPlans => LocalizationManager.Instance.Translate("Configurator.PlansEditor.NoPlans"); }}
}
