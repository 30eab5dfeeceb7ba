/*
 * Forty-three read-only texts live here, under Configurator.PlansImageEditor. Each getter passes a
 * literal key to LocalizationManager.Instance.Translate and returns whatever comes back, with no
 * caching, defaulting or checks. The key is always the two-segment path followed by the property
 * name, copied by hand. Prefixes such as Button, Butt, Msg, TT and CM therefore appear in the keys
 * exactly as in the names.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        /// <summary>
        /// Nested directly in Configurator rather than in ScheduleWizardFolder, so its keys have
        /// only one segment between Configurator and the property name, for example
        /// Configurator.PlansImageEditor.ButtonEraseToolTip.
        /// </summary>
        public static class PlansImageEditor
        {
            public static string ButtonEraseToolTip
            {
                get
                {
                    // Each read runs LocalizationManager.Instance.Translate again; the static
                    // class keeps no copy of the result.
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonEraseToolTip");
                }
            }

            public static string ButtonPointerToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonPointerToolTip");
                }
            }

            public static string ButtonCameraToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonCameraToolTip");
                }
            }

            /// <summary>
            /// ButtonImageLoadToolTip, ButtonImageLoadLabel and ButtonOpenImageToolTip are three
            /// separate keys, so changing one text touches none of the others.
            /// </summary>
            public static string ButtonImageLoadToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonImageLoadToolTip");
                }
            }

            public static string ButtonNewPlanToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonNewPlanToolTip");
                }
            }

            public static string ButtonLineToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonLineToolTip");
                }
            }

            /// <summary>
            /// ButtonCoordLinkToolTip and CoordLinkButtonTooltip, further down, use the same words
            /// in a different order and casing. They are two keys and resolve independently.
            /// </summary>
            public static string ButtonCoordLinkToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonCoordLinkToolTip");
                }
            }

            public static string ButtonImageLoadLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonImageLoadLabel");
                }
            }

            /// <summary>
            /// ObjectsLengthLabel and ObjectsWidthLabel are separate from PlansSize.PlansLength and
            /// PlansSize.PlansWidth, whose keys begin with Configurator.PlansSize.
            /// </summary>
            public static string ObjectsLengthLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ObjectsLengthLabel");
                }
            }

            public static string ObjectsWidthLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ObjectsWidthLabel");
                }
            }

            public static string ButtonRectToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonRectToolTip");
                }
            }

            public static string ButtonEllipseToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonEllipseToolTip");
                }
            }

            public static string ButtonTextToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonTextToolTip");
                }
            }

            public static string ButtonOpenImageToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonOpenImageToolTip");
                }
            }

            public static string ButtonUndoToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonUndoToolTip");
                }
            }

            public static string ButtonRedoToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonRedoToolTip");
                }
            }

            /// <summary>
            /// This name begins with Butt, not Button, and the key repeats that exact spelling;
            /// ButtonNewPlanToolTip is a different key.
            /// </summary>
            public static string ButtNewPlanLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtNewPlanLabel");
                }
            }

            public static string ButtonSelectArea
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonSelectArea");
                }
            }

            /// <summary>
            /// The CM prefix stays in the key exactly as written in the property name.
            /// </summary>
            public static string CMShowVideo
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.CMShowVideo");
                }
            }

            public static string AllImages
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.AllImages");
                }
            }

            /// <summary>
            /// The text is returned untouched; this getter adds no default and does no null check
            /// on what Translate gives back.
            /// </summary>
            public static string EnterTheText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.EnterTheText");
                }
            }

            /// <summary>
            /// MsgSetSecondLink and MsgAttention are independent keys; these getters do not pair
            /// them.
            /// </summary>
            public static string MsgSetSecondLink
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.MsgSetSecondLink");
                }
            }

            public static string MsgAttention
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.MsgAttention");
                }
            }

            /// <summary>
            /// LinkPointetOnto is spelled the same in the name and the key. Renaming the property
            /// would not change the lookup unless the literal is edited too.
            /// </summary>
            public static string LinkPointetOnto
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.LinkPointetOnto");
                }
            }

            /// <summary>
            /// ChangeLinkDist, LinksDistMin and Distance are three separate lookups, and no number
            /// is formatted into any of them here.
            /// </summary>
            public static string ChangeLinkDist
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ChangeLinkDist");
                }
            }

            public static string ChangeTargetPlan
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ChangeTargetPlan");
                }
            }

            public static string LinksDistMin
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.LinksDistMin");
                }
            }

            public static string Distance
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.Distance");
                }
            }

            /// <summary>
            /// The TT prefix is part of the key text as written.
            /// </summary>
            public static string TTEmptyLink
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.TTEmptyLink");
                }
            }

            public static string MsgChannelNotFound
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.MsgChannelNotFound");
                }
            }

            /// <summary>
            /// Thickness and Palette carry no unit or value; like the rest, they are fixed keys.
            /// </summary>
            public static string Thickness
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.Thickness");
                }
            }

            public static string Palette
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.Palette");
                }
            }

            /// <summary>
            /// ShowCameraFieldOfView and HideCameraFieldOfView are paired by name only. Each getter
            /// looks up its own key, and neither is derived from the other.
            /// </summary>
            public static string ShowCameraFieldOfView
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ShowCameraFieldOfView");
                }
            }

            public static string HideCameraFieldOfView
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.HideCameraFieldOfView");
                }
            }

            /// <summary>
            /// This getter only returns text; it shows no prompt and changes no plan.
            /// </summary>
            public static string ClearPlanQuestion
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ClearPlanQuestion");
                }
            }

            /// <summary>
            /// ButtonChangeSizeToolTip and ButtonChangeSizeLabel follow the same ToolTip and Label
            /// split as ButtonImageLoadToolTip and ButtonImageLoadLabel.
            /// </summary>
            public static string ButtonChangeSizeToolTip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonChangeSizeToolTip");
                }
            }

            public static string ButtonChangeSizeLabel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.ButtonChangeSizeLabel");
                }
            }

            public static string DeleteCamera
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.DeleteCamera");
                }
            }

            public static string TipCamerasDragToPlan
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.TipCamerasDragToPlan");
                }
            }

            /// <summary>
            /// OkButton and AcceptButton are separate keys, so their texts can differ.
            /// </summary>
            public static string OkButton
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.OkButton");
                }
            }

            public static string OpenCamerasWindow
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.OpenCamerasWindow");
                }
            }

            /// <summary>
            /// The name ends in Tooltip with a lower-case t, and the key copies that casing.
            /// Whether case matters in a lookup is decided inside Translate.
            /// </summary>
            public static string CoordLinkButtonTooltip
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.CoordLinkButtonTooltip");
                }
            }

            /// <summary>
            /// A new entry added to this class needs both a property and a matching literal key
            /// that ends in the property's name.
            /// </summary>
            public static string AcceptButton
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.PlansImageEditor.AcceptButton");
                }
            }

        }
    }
}
