/*
 * Supplies the translated texts for archive search: window titles and headers, search-type and
 * class names, on/off and use/not-use filter captions, speed levels, and the texts of nested
 * groups. Each getter passes a literal dotted key to LocalizationManager.Instance.Translate on
 * every read and keeps nothing. The key path follows the nesting: top-level members use
 * "GUI.ArchiveSearch.X", ApplyOrCancelPanel adds ".ApplyOrCancelPanel", Filters adds ".Filters",
 * and ColorSearch inside Filters adds ".Filters.ColorSearch". No getter here calls another, so
 * reads can happen in any order. ArchiveSearch, Filters and ColorSearch are declared partial, so
 * their members may be spread over more than one declaration.
 */
using System;

namespace Localization.Strings
{
    public static partial class GUI
    {
        public static partial class ArchiveSearch
        {
            /// <summary>
            /// The key is the literal "GUI.ArchiveSearch.IndexatorTitle", not built with nameof, so
            /// renaming the property still compiles but keeps reading the old key; a key change has
            /// to be made in the string and the translation entries together.
            /// </summary>
            public static string IndexatorTitle
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.IndexatorTitle"); }
            }
            /// <summary>
            /// StrongSearch reads "GUI.ArchiveSearch.StrongSearch", a different entry from Strong
            /// further down, so the two captions can be translated apart.
            /// </summary>
            public static string StrongSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.StrongSearch"); }
            }
            public static string IndexatorOff
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.IndexatorOff"); }
            }
            public static string HumanSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.HumanSearch"); }
            }
            /// <summary>
            /// Translate's result is handed back untouched and no string.Format runs here, so if
            /// the translated PatternsCountPattern text holds placeholders the caller has to fill
            /// them; PatternsCount further down is a separate key.
            /// </summary>
            public static string PatternsCountPattern
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.PatternsCountPattern"); }
            }
            /// <summary>
            /// The Off and On states have one key each; this class holds no filter state, so the
            /// caller must read FaceSearchOn or FaceSearchOff to match the state it keeps.
            /// </summary>
            public static string FaceSearchOff
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.FaceSearchOff"); }
            }
            public static string FaceSearchOn
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.FaceSearchOn"); }
            }
            public static string CrossCamOn
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.CrossCamOn"); }
            }
            public static string CrossCamOff
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.CrossCamOff"); }
            }
            /// <summary>
            /// CrossCamTitle, CrossCamOn and CrossCamOff are three keys, so the heading and the two
            /// state words of the cross-camera option resolve independently.
            /// </summary>
            public static string CrossCamTitle
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.CrossCamTitle"); }
            }
            /// <summary>
            /// SwitchOff and SwitchOn carry no feature name in their keys, unlike LineCrossOn or
            /// PositionOn, so every caption that reads them shares one translation.
            /// </summary>
            public static string SwitchOff
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SwitchOff"); }
            }
            public static string SwitchOn
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SwitchOn"); }
            }
            public static string LineCrossOff
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.LineCrossOff"); }
            }
            public static string LineCrossOn
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.LineCrossOn"); }
            }
            /// <summary>
            /// PositionTitle, PositionOn and PositionOff follow the same title-plus-two-states form
            /// as the cross-camera trio, with keys such as "GUI.ArchiveSearch.PositionOn".
            /// </summary>
            public static string PositionTitle
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.PositionTitle"); }
            }
            public static string PositionOn
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.PositionOn"); }
            }
            public static string PositionOff
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.PositionOff"); }
            }
            /// <summary>
            /// ProportionTitle heads four choice texts, ProportionHorisontal, ProportionVert,
            /// ProportionSquare and ProportionAny; each key is spelled exactly as its property, so
            /// the translation entries must use "ProportionHorisontal" and "ProportionVert" as
            /// written.
            /// </summary>
            public static string ProportionTitle
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ProportionTitle"); }
            }
            public static string ProportionHorisontal
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ProportionHorisontal"); }
            }
            public static string ProportionVert
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ProportionVert"); }
            }
            public static string ProportionSquare
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ProportionSquare"); }
            }
            public static string ProportionAny
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ProportionAny"); }
            }
            /// <summary>
            /// SizeTitle, AnySize and SizePattern are plain text lookups; no size value is read or
            /// checked here, and SizePattern is returned as Translate gives it.
            /// </summary>
            public static string SizeTitle
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SizeTitle"); }
            }
            public static string AnySize
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.AnySize"); }
            }
            public static string SizePattern
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SizePattern"); }
            }
            /// <summary>
            /// Only the question text comes from here; showing a dialog and acting on the answer
            /// happen in whatever code reads it.
            /// </summary>
            public static string SaveChangesQuestion
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SaveChangesQuestion"); }
            }
            /// <summary>
            /// The four cluster names, Unknown, Torso, Head and Legs, each have their own key of
            /// the form "GUI.ArchiveSearch.&lt;Name&gt;Cluster"; the class does not map cluster
            /// values to these texts.
            /// </summary>
            public static string UnknownCluster
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.UnknownCluster"); }
            }
            public static string TorsoCluster
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.TorsoCluster"); }
            }
            public static string HeadCluster
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.HeadCluster"); }
            }
            public static string LegsCluster
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.LegsCluster"); }
            }
            public static string CarSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.CarSearch"); }
            }
            public static string CombineIndexatorSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.CombineIndexatorSearch"); }
            }
            public static string AnyObjectSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.AnyObjectSearch"); }
            }
            /// <summary>
            /// HumanSearch, CarSearch and AnyObjectSearch each have a companion Hint getter whose
            /// key adds "Hint", so HumanSearch reads "GUI.ArchiveSearch.HumanSearch" and
            /// HumanSearchHint reads "GUI.ArchiveSearch.HumanSearchHint"; CombineIndexatorSearch
            /// has none.
            /// </summary>
            public static string HumanSearchHint
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.HumanSearchHint"); }
            }
            public static string CarSearchHint
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.CarSearchHint"); }
            }
            public static string AnyObjectSearchHint
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.AnyObjectSearchHint"); }
            }
            /// <summary>
            /// TypeDeleteWarning returns only the warning text; any confirmation step before a
            /// delete lives with the caller.
            /// </summary>
            public static string TypeDeleteWarning
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.TypeDeleteWarning"); }
            }
            /// <summary>
            /// The key repeats the full property name,
            /// "GUI.ArchiveSearch.TbNoFiltersNearChannelsButtonText", so shortening the name in
            /// code does not shorten the key.
            /// </summary>
            public static string TbNoFiltersNearChannelsButtonText
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.TbNoFiltersNearChannelsButtonText"); }
            }
            public static string TbNoFiltersText
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.TbNoFiltersText"); }
            }
            /// <summary>
            /// Six ClassName getters are declared here, Unknown, Human, Vehicle and Misc at this
            /// point and AutoPlate and Any further down, all sharing the
            /// "GUI.ArchiveSearch.&lt;Name&gt;ClassName" key form.
            /// </summary>
            public static string UnknownClassName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.UnknownClassName"); }
            }
            public static string HumanClassName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.HumanClassName"); }
            }
            public static string VehicleClassName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.VehicleClassName"); }
            }
            public static string MiscClassName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.MiscClassName"); }
            }
            public static string UseSASH
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.UseSASH"); }
            }
            public static string InteractiveSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.InteractiveSearch"); }
            }
            /// <summary>
            /// Events, Title and Table are short names, but the ArchiveSearch segment in their keys
            /// keeps them apart from same-named texts of other GUI classes.
            /// </summary>
            public static string Events
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Events"); }
            }
            public static string Title
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Title"); }
            }
            public static string Table
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Table"); }
            }
            /// <summary>
            /// SaveIndex, like SaveChangesQuestion, only yields a caption; no saving happens in
            /// this getter.
            /// </summary>
            public static string SaveIndex
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SaveIndex"); }
            }
            /// <summary>
            /// This Yes/No pair reads "GUI.ArchiveSearch.Yes" and "GUI.ArchiveSearch.No", the third
            /// such pair beside those of ArchiveEventsWindow and ArchiveMarksWindow, each resolved
            /// on its own key.
            /// </summary>
            public static string Yes
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Yes"); }
            }
            public static string No
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.No"); }
            }
            /// <summary>
            /// Use and UseNot captions come in pairs for Size, Proportion, Position, Line, Face and
            /// Color; within a pair the order varies, with ProportionUseNot and PositionUseNot
            /// declared first, which has no effect on lookup.
            /// </summary>
            public static string SizeUse
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SizeUse"); }
            }
            public static string SizeUseNot
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SizeUseNot"); }
            }
            /// <summary>
            /// Height and Width are labels only; nothing here checks or stores a dimension.
            /// </summary>
            public static string Height
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Height"); }
            }
            public static string Width
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Width"); }
            }
            public static string ProportionUseNot
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ProportionUseNot"); }
            }
            public static string ProportionUse
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ProportionUse"); }
            }
            public static string PositionUseNot
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.PositionUseNot"); }
            }
            public static string PositionUse
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.PositionUse"); }
            }
            public static string LineUse
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.LineUse"); }
            }
            public static string LineUseNot
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.LineUseNot"); }
            }
            /// <summary>
            /// Both, First and Second are three independent keys; which one fits a given selection
            /// is decided by the caller.
            /// </summary>
            public static string Both
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Both"); }
            }
            public static string First
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.First"); }
            }
            public static string Second
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Second"); }
            }
            /// <summary>
            /// FaceOn here reads "GUI.ArchiveSearch.FaceOn", while Filters.FaceOn reads
            /// "GUI.ArchiveSearch.Filters.FaceOn"; the member name is the same, so the qualifying
            /// class in the caller decides which text is shown.
            /// </summary>
            public static string FaceOn
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.FaceOn"); }
            }
            public static string FaceUse
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.FaceUse"); }
            }
            public static string FaceUseNot
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.FaceUseNot"); }
            }
            public static string ColorUse
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ColorUse"); }
            }
            public static string ColorUseNot
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ColorUseNot"); }
            }
            public static string PatternsCount
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.PatternsCount"); }
            }
            /// <summary>
            /// Type, TypeSettings and TypeOfSearch are separate entries, each looked up on its own;
            /// sharing a name prefix ties nothing together.
            /// </summary>
            public static string Type
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Type"); }
            }
            public static string Strong
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Strong"); }
            }
            public static string ClearFilter
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ClearFilter"); }
            }
            public static string TypeSettings
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.TypeSettings"); }
            }
            public static string SelfSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SelfSearch"); }
            }
            /// <summary>
            /// Speed, the three levels HighSpeed, NormalSpeed and LowSpeed, HelpSpeed and
            /// SpeedHeader below are six keys; no speed value is mapped to a level here, so the
            /// caller picks the level text.
            /// </summary>
            public static string Speed
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Speed"); }
            }
            public static string HighSpeed
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.HighSpeed"); }
            }
            public static string NormalSpeed
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.NormalSpeed"); }
            }
            public static string LowSpeed
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.LowSpeed"); }
            }
            public static string HelpSpeed
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.HelpSpeed"); }
            }
            /// <summary>
            /// AutoPlateClassName and AnyClassName complete the ClassName set begun above with
            /// UnknownClassName.
            /// </summary>
            public static string AutoPlateClassName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.AutoPlateClassName"); }
            }
            public static string AnyClassName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.AnyClassName"); }
            }
            /// <summary>
            /// FromFile, Load and Add only supply captions; no file is opened and no item is added
            /// by these getters.
            /// </summary>
            public static string FromFile
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.FromFile"); }
            }
            public static string Load
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Load"); }
            }
            public static string Add
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Add"); }
            }
            public static string SpeedHeader
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SpeedHeader"); }
            }
            public static string People
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.People"); }
            }
            /// <summary>
            /// Mothion is used as written, and its key "GUI.ArchiveSearch.Mothion" carries the same
            /// spelling.
            /// </summary>
            public static string Mothion
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Mothion"); }
            }
            /// <summary>
            /// FromPatterns and FromPattern further down differ by one letter and read two separate
            /// keys, so swapping them in a caller yields the other entry's text.
            /// </summary>
            public static string FromPatterns
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.FromPatterns"); }
            }
            /// <summary>
            /// Objs and Objs2 are two keys; the digit is part of the key string, giving
            /// "GUI.ArchiveSearch.Objs2".
            /// </summary>
            public static string Objs
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Objs"); }
            }
            public static string Objs2
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Objs2"); }
            }
            public static string TypeOfSearch
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.TypeOfSearch"); }
            }
            /// <summary>
            /// Channels, AllChannels, AnyChannels and HeaderChannels are four keys, and
            /// Filters.HeaderCameras is a fifth under the Filters segment.
            /// </summary>
            public static string Channels
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Channels"); }
            }
            public static string AllChannels
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.AllChannels"); }
            }
            public static string AnyChannels
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.AnyChannels"); }
            }
            public static string HeaderChannels
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.HeaderChannels"); }
            }
            /// <summary>
            /// HeaderTime reads "GUI.ArchiveSearch.HeaderTime", while the member of the same name
            /// in Filters reads "GUI.ArchiveSearch.Filters.HeaderTime", so the two headers can be
            /// translated apart.
            /// </summary>
            public static string HeaderTime
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.HeaderTime"); }
            }
            /// <summary>
            /// CloseButton and DeactivateButton below are captions only; the actions behind the
            /// buttons are not tied to these getters.
            /// </summary>
            public static string CloseButton
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.CloseButton"); }
            }
            public static string SettingsDoesntUse
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SettingsDoesntUse"); }
            }
            public static string WindowTitle
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.WindowTitle"); }
            }
            /// <summary>
            /// EmptyResult returns text only; deciding when a result counts as empty is left to the
            /// caller.
            /// </summary>
            public static string EmptyResult
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.EmptyResult"); }
            }
            public static string DeactivateButton
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.DeactivateButton"); }
            }
            public static string FromPattern
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.FromPattern"); }
            }
            public static string ByColors
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ByColors"); }
            }

            /// <summary>
            /// Non-partial nested class with two getters; nesting adds its name as a key segment,
            /// so OK resolves "GUI.ArchiveSearch.ApplyOrCancelPanel.OK".
            /// </summary>
            public static class ApplyOrCancelPanel
            {
                public static string OK
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ApplyOrCancelPanel.OK"); }
                }
                /// <summary>
                /// Cancel likewise reads "GUI.ArchiveSearch.ApplyOrCancelPanel.Cancel"; moving
                /// either getter out of this nested class without editing the literal would keep
                /// the old key.
                /// </summary>
                public static string Cancel
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.ApplyOrCancelPanel.Cancel"); }
                }
            }

            public static partial class Filters
            {
                /// <summary>
                /// FaceOn, FaceOff and FaceOnOff are three keys under the Filters segment;
                /// FaceOnOff is not composed from the other two.
                /// </summary>
                public static string FaceOn
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.FaceOn"); }
                }
                public static string FaceOff
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.FaceOff"); }
                }
                public static string FaceOnOff
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.FaceOnOff"); }
                }
                /// <summary>
                /// SetPosition, SetProportion, SetSizes and SetLineCross are Filters-level
                /// captions, distinct from the top-level PositionTitle, ProportionTitle and
                /// SizeTitle.
                /// </summary>
                public static string SetPosition
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SetPosition"); }
                }
                public static string SetProportion
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SetProportion"); }
                }
                /// <summary>
                /// MaxSize and MinSize return text only; no limit is kept or checked, so keeping
                /// min below max is up to the code that uses them.
                /// </summary>
                public static string MaxSize
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.MaxSize"); }
                }
                public static string MinSize
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.MinSize"); }
                }
                public static string SetSizes
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SetSizes"); }
                }
                public static string SetLineCross
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SetLineCross"); }
                }
                public static string Clear
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.Clear"); }
                }
                /// <summary>
                /// SetInterCamera, ObjInterCamera and CrossCameraSearch at the end of Filters are
                /// three keys, none of which shares an entry with the top-level CrossCam getters.
                /// </summary>
                public static string SetInterCamera
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SetInterCamera"); }
                }
                public static string SetAuto
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SetAuto"); }
                }
                public static string ObjInterCamera
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.ObjInterCamera"); }
                }
                /// <summary>
                /// SetLineCrossOnOff is its own key, not built by joining SetLineCross with an On
                /// or Off word.
                /// </summary>
                public static string SetLineCrossOnOff
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SetLineCrossOnOff"); }
                }
                /// <summary>
                /// SimilarTo, Many and Similar are three separate entries; any joining of them into
                /// a sentence is done by the caller.
                /// </summary>
                public static string SimilarTo
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SimilarTo"); }
                }
                public static string Many
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.Many"); }
                }
                public static string Similar
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.Similar"); }
                }
                public static string Patterns
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.Patterns"); }
                }
                /// <summary>
                /// Addpattern keeps its lower-case "p" in "GUI.ArchiveSearch.Filters.Addpattern", a
                /// key apart from Patterns above it.
                /// </summary>
                public static string Addpattern
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.Addpattern"); }
                }
                public static string TypeAdding
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.TypeAdding"); }
                }
                /// <summary>
                /// MessageColorSearch, TypeColorSearch and ColorSearch2 belong to Filters itself,
                /// while the four texts of the nested ColorSearch class carry an extra
                /// ".ColorSearch" segment.
                /// </summary>
                public static string MessageColorSearch
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.MessageColorSearch"); }
                }
                public static string AutoSearch
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.AutoSearch"); }
                }
                public static string TypeColorSearch
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.TypeColorSearch"); }
                }
                public static string SpeedAndAcc
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SpeedAndAcc"); }
                }
                /// <summary>
                /// ColorSearch2 is a string property and ColorSearch below is a nested class; C#
                /// rejects a property and a nested type with the same name in one type, so
                /// ColorSearch2 cannot be renamed to ColorSearch while that class exists.
                /// </summary>
                public static string ColorSearch2
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.ColorSearch2"); }
                }
                public static string FaceSearch2
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.FaceSearch2"); }
                }
                /// <summary>
                /// LineCrossDirection is a single caption; no direction value is held here.
                /// </summary>
                public static string LineCrossDirection
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.LineCrossDirection"); }
                }
                public static string LineCrossSearch2
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.LineCrossSearch2"); }
                }
                /// <summary>
                /// The Search2 getters (ColorSearch2, FaceSearch2, LineCrossSearch2,
                /// PositionSearch2, ProportionSearch2, SizeSearch2) each read their own key, and
                /// the shorter Position, Proportion and Size captions beside them are separate
                /// entries.
                /// </summary>
                public static string PositionSearch2
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.PositionSearch2"); }
                }
                public static string Position
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.Position"); }
                }
                public static string ProportionSearch2
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.ProportionSearch2"); }
                }
                public static string Proportion
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.Proportion"); }
                }
                public static string HeaderCameras
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.HeaderCameras"); }
                }
                public static string HeaderTime
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.HeaderTime"); }
                }
                public static string SizeSearch2
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SizeSearch2"); }
                }
                public static string Size
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.Size"); }
                }
                public static string CrossCameraSearch
                {
                    get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.CrossCameraSearch"); }
                }

                public static partial class ColorSearch
                {
                    /// <summary>
                    /// Keys in this doubly nested class have five segments, such as
                    /// "GUI.ArchiveSearch.Filters.ColorSearch.SearchFilterName"; moving the class
                    /// to another level requires editing every literal to match.
                    /// </summary>
                    public static string SearchFilterName
                    {
                        get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.ColorSearch.SearchFilterName"); }
                    }
                    /// <summary>
                    /// FastColorSelect and ToolSelect are separate captions; no color or tool
                    /// choice is stored by this class.
                    /// </summary>
                    public static string FastColorSelect
                    {
                        get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.ColorSearch.FastColorSelect"); }
                    }
                    public static string ToolSelect
                    {
                        get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.ColorSearch.ToolSelect"); }
                    }
                    /// <summary>
                    /// Eraser resolves "GUI.ArchiveSearch.Filters.ColorSearch.Eraser"; nothing here
                    /// records which tool is active.
                    /// </summary>
                    public static string Eraser
                    {
                        get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.ColorSearch.Eraser"); }
                    }
                }
            }
        }
    }
}
