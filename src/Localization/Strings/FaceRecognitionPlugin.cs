namespace Localization.Strings
{
    #pragma warning disable 1591

    /// <summary>
    /// Class contain locale string for all module.
    /// </summary>
    public static class FaceRecognitionPlugin
    {
        /// <summary>
        /// Every property here calls Translate on each read and never caches the result. A getter
        /// read after the language changes returns the phrase for the new language. A caller that
        /// copies a value into a field keeps the old language until it reads the property again.
        /// </summary>
        public static string ModuleName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.ModuleName"); } }
        /// <summary>
        /// The key is "FaceRecognitionPlugin.EventMainName", the bare prefix plus the property
        /// name. No nested class reuses this name, so this getter and its one resource entry are
        /// the single place this phrase comes from.
        /// </summary>
        public static string EventMainName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.EventMainName"); } }
        /// <summary>
        /// Although the name reads like a flag, IsIdentified returns the translated string for its
        /// key, not a bool. It carries no identification state, so code that needs that state
        /// cannot test this value.
        /// </summary>
        public static string IsIdentified { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.IsIdentified"); } }
        /// <summary>
        /// UserId here reads "FaceRecognitionPlugin.UserId", while MetaInfoControl.UserId reads
        /// "FaceRecognitionPlugin.MetaInfoControl.UserId". The two entries are translated
        /// independently, so editing the wording of one leaves the other unchanged.
        /// </summary>
        public static string UserId { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.UserId"); } }
        /// <summary>
        /// These lower-case keys (lastName, firstName, patronymic, groups, additionalInfo) are
        /// separate entries from the capitalised ones in Catalog, MetaInfoControl and
        /// FiltersControl. The keys are written exactly as they appear here, so changing their case
        /// changes which entry is looked up.
        /// </summary>
        public static string lastName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.lastName"); } }
        /// <summary>
        /// firstName has a two-segment key, "FaceRecognitionPlugin.firstName". Its nearest
        /// relatives, Catalog.FirstName, Catalog.FirstNameDots and Catalog.DefaultFirstName, each
        /// have three segments and are looked up on their own.
        /// </summary>
        public static string firstName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.firstName"); } }
        /// <summary>
        /// The same word also appears under FiltersControl.Patronymic, Catalog.Patronymic,
        /// Catalog.PatronymicDots and Catalog.DeafultPatronymic. That makes five resource entries,
        /// so rewording the idea means editing each one that a screen actually reads.
        /// </summary>
        public static string patronymic { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.patronymic"); } }
        /// <summary>
        /// groups and Groups below differ only in case. C# treats them as two members, and they use
        /// two keys: "FaceRecognitionPlugin.groups" and "FaceRecognitionPlugin.Groups". Merging
        /// them would make two entries share one phrase.
        /// </summary>
        public static string groups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.groups"); } }
        /// <summary>
        /// Seven keys cover additional info: this one, Archive.AdditionalInfo,
        /// FiltersControl.Additionalinfo, MetaInfoControl.AdditionalInfo, Reports.AdditionalInfo,
        /// Catalog.AdditionalInfo and Catalog.AdditionalInfoDots. Each getter passes its own
        /// literal, so an entry added or changed for one of them reaches only that getter.
        /// </summary>
        public static string additionalInfo { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.additionalInfo"); } }
        /// <summary>
        /// The key "FaceRecognitionPlugin.IdentMenuItemName" has no section segment. It therefore
        /// sits beside ModuleName and EventMainName among the top-level entries, not under any
        /// nested prefix.
        /// </summary>
        public static string IdentMenuItemName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.IdentMenuItemName"); } }
        /// <summary>
        /// ServerFail is a top-level key, distinct from SettingsWindow.ServerIsNotAvailable,
        /// Reports.ServerIsBusy and Reports.ServerResponseNotCorrect. Each is a separate entry, so
        /// which server message appears depends on which getter the caller reads.
        /// </summary>
        public static string ServerFail { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.ServerFail"); } }
        /// <summary>
        /// IndexQualityFail and Catalog.ErrorIndexesGeneral are two different keys. Each getter
        /// calls Translate once with its own literal, so neither falls back to the other.
        /// </summary>
        public static string IndexQualityFail { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.IndexQualityFail"); } }
        /// <summary>
        /// Export here maps to "FaceRecognitionPlugin.Export". Inside the Reports class the simple
        /// name Export binds to Reports.Export instead, so code placed there must write
        /// FaceRecognitionPlugin.Export to reach this entry.
        /// </summary>
        public static string Export { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Export"); } }
        /// <summary>
        /// Time has three keys: this one, Archive.Time and Reports.Time. Inside Archive or Reports
        /// the unqualified name Time resolves to that class's own member, because C# name lookup
        /// searches the innermost class first.
        /// </summary>
        public static string Time { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Time"); } }
        /// <summary>
        /// Groups, Time, Channels and Export also exist in nested classes under other keys, such as
        /// "FaceRecognitionPlugin.Reports.Groups". Each screen can therefore word the same idea
        /// differently. Code that reads the top-level one gets the top-level phrase, not the
        /// section's.
        /// </summary>
        public static string Groups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Groups"); } }
        /// <summary>
        /// Channels is plural in three places: here, in FiltersControl and in Reports. It is
        /// singular as Archive.Channel and Reports.Channel. Plural and singular forms are distinct
        /// keys, so Reports holds both a Channel entry and a Channels entry.
        /// </summary>
        public static string Channels { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Channels"); } }
        /// <summary>
        /// NeedOneSample and NeedOneSampleTitile below are two independent entries. A caller that
        /// shows both must read both getters, because neither getter reads the other.
        /// </summary>
        public static string NeedOneSample { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.NeedOneSample"); } }
        /// <summary>
        /// The key is spelled exactly like the property name. Changing one without the other breaks
        /// the lookup for this text.
        /// </summary>
        public static string NeedOneSampleTitile { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.NeedOneSampleTitile"); } }
        /// <summary>
        /// Choose exists here and as Catalog.Choose. The keys differ by the Catalog segment, so a
        /// translator may give the catalog a different word from the top-level one.
        /// </summary>
        public static string Choose { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Choose"); } }
        /// <summary>
        /// AllPictures is a separate entry from ChannelCheckTree.All and
        /// FaceInfoVisualizer.MenuHeaderAll, even though all three names contain the same word.
        /// Each getter passes its own full key.
        /// </summary>
        public static string AllPictures { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.AllPictures"); } }
        /// <summary>
        /// ErrorLoad and Error below are separate keys, even though one name extends the other. The
        /// literal for ErrorLoad is "FaceRecognitionPlugin.ErrorLoad", not a combination built from
        /// Error.
        /// </summary>
        public static string ErrorLoad { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.ErrorLoad"); } }
        /// <summary>
        /// Section-specific error texts such as Catalog.ErrorAdding, Catalog.ExportError and
        /// Reports.ExportDataError live under their own prefixes and do not go through this getter.
        /// </summary>
        public static string Error { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Error"); } }
        /// <summary>
        /// The getter body is a single expression with no branching. SelectFace returns exactly
        /// what Translate returns for "FaceRecognitionPlugin.SelectFace", with no trimming or
        /// fallback added here.
        /// </summary>
        public static string SelectFace { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SelectFace"); } }
        /// <summary>
        /// Filter is singular here. Archive.Filters and Catalog.Filters are plural keys, and
        /// Catalog.FaceGroupsReport.Filter is a singular key three segments deep. Renaming any of
        /// these members without its literal leaves the lookup unchanged; editing the literal
        /// changes which entry is read.
        /// </summary>
        public static string Filter { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Filter"); } }
        /// <summary>
        /// On and Off are two unrelated entries. This class has no getter that chooses between
        /// them, so a caller that toggles a label reads one or the other according to its own
        /// state.
        /// </summary>
        public static string On { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.On"); } }
        public static string Off { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Off"); } }
        /// <summary>
        /// Hide and Show, like On and Off, are a pair only by name. If a caller swaps which getter
        /// it reads, the label swaps too; nothing here checks that the pair is used consistently.
        /// </summary>
        public static string Hide { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Hide"); } }
        public static string Show { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Show"); } }
        /// <summary>
        /// This property is named TimeSpan, so inside FaceRecognitionPlugin and all its nested
        /// classes the simple name TimeSpan binds to this string property, not to System.TimeSpan.
        /// Code added in this file that needs the struct must write System.TimeSpan.
        /// </summary>
        public static string TimeSpan { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.TimeSpan"); } }
        /// <summary>
        /// AdvColorPicker is separate from GroupManagement.groupColorPicker, Catalog.Color and
        /// Catalog.ColorDots. These four color keys each sit under their own prefix and letter
        /// case.
        /// </summary>
        public static string AdvColorPicker { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.AdvColorPicker"); } }
        /// <summary>
        /// ExportTitle is distinct from Reports.ExportHeader, Reports.SaveDialogTitle and
        /// Catalog.FaceGroupsReport.SaveDialogTitle. The last two share the property name
        /// SaveDialogTitle but read keys under different prefixes.
        /// </summary>
        public static string ExportTitle { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.ExportTitle"); } }
        /// <summary>
        /// The key is spelled exactly like the property name. Any rename must keep the key in step
        /// with the resource entry.
        /// </summary>
        public static string NotExcecuteCommand { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.NotExcecuteCommand"); } }
        /// <summary>
        /// LicenseCountExceed is a top-level key. The Visualiser class keeps its own
        /// LicenseErrorHeader and LicenseError pair, so a change to licence wording has three
        /// entries to consider.
        /// </summary>
        public static string LicenseCountExceed { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.LicenseCountExceed"); } }
        /// <summary>
        /// ThermalCapabilitiesSettings and DetectedAlarmTemperatureFace below are the only
        /// temperature keys in this class. Both sit at the top level with no section segment.
        /// </summary>
        public static string ThermalCapabilitiesSettings { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.ThermalCapabilitiesSettings"); } }
        /// <summary>
        /// Alarm-related keys appear at the top level here, in Reports (IsAlarm, IsAlarmTooltip),
        /// in GroupManagement (cbGenerateAlarm) and in Catalog (GroupsAlarmHint). Each is looked up
        /// on its own.
        /// </summary>
        public static string DetectedAlarmTemperatureFace { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.DetectedAlarmTemperatureFace"); } }
        /// <summary>
        /// Emotion (singular, top level) and Reports.Emotions (plural) are different keys. Reports
        /// adds PositiveEmotion, NeutralEmotion, NegativeEmotion and UnknownEmotion under its own
        /// prefix.
        /// </summary>
        public static string Emotion { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Emotion"); } }
        /// <summary>
        /// EmotionConfidence and SettingsWindow.RecognitionConfidence both end in Confidence but
        /// read unrelated entries. Neither phrase is derived from the other.
        /// </summary>
        public static string EmotionConfidence { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.EmotionConfidence"); } }
        /// <summary>
        /// FaceCovered and FaceRotated below are two independent top-level keys. The class has no
        /// combined entry, so a caller that reports both conditions reads both getters.
        /// </summary>
        public static string FaceCovered { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FaceCovered"); } }
        public static string FaceRotated { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FaceRotated"); } }
        /// <summary>
        /// This hint is one whole entry, fetched with a single call. Reports and Catalog instead
        /// split their hints into numbered keys such as SampleImageHint1 and LandMarksHint1.
        /// </summary>
        public static string HintAboutUnrecognizablePhotos { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.HintAboutUnrecognizablePhotos"); } }

        /// <summary>
        /// Nested classes add their own name as a second key segment, giving keys of the form
        /// "FaceRecognitionPlugin.Archive.&lt;Property&gt;". A new nested class needs entries under
        /// that prefix.
        /// </summary>
        public static class Archive
        {
            /// <summary>
            /// Archive.Filters reads "FaceRecognitionPlugin.Archive.Filters", a plural key that
            /// parallels Catalog.Filters. The two sections can word their filter captions
            /// differently.
            /// </summary>
            public static string Filters { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Archive.Filters"); } }
            /// <summary>
            /// Photo is the Archive section's own key. Catalog uses AddPhoto, NeedAddPhoto and
            /// ExportPhoto, and none of them share this entry.
            /// </summary>
            public static string Photo { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Archive.Photo"); } }
            /// <summary>
            /// Archive.Channel is a singular key. Reports.Channel is a second singular key under a
            /// different prefix, so the two can be worded apart.
            /// </summary>
            public static string Channel { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Archive.Channel"); } }
            public static string Time { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Archive.Time"); } }
            /// <summary>
            /// FullName appears in four sections: Archive, MetaInfoControlRT, Reports and Catalog.
            /// Each reads its own key, so text shown from Archive.FullName is unaffected by a
            /// change to Catalog.FullName.
            /// </summary>
            public static string FullName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Archive.FullName"); } }
            /// <summary>
            /// This is one of seven getters named groups or Groups. The others are the two at the
            /// top level and those in FiltersControl, Reports, Catalog and
            /// Catalog.FaceGroupsReport.
            /// </summary>
            public static string Groups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Archive.Groups"); } }
            public static string AdditionalInfo { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Archive.AdditionalInfo"); } }
            /// <summary>
            /// A leading lower-case letter, as in bRefresh, is part of the key, so the property
            /// name must stay as it is to match.
            /// </summary>
            public static string bRefresh { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Archive.bRefresh"); } }
            /// <summary>
            /// NoArchive is separate from Catalog.ErrorAddingNoArchive. Both names mention a
            /// missing archive, but changing one entry leaves the other as it was.
            /// </summary>
            public static string NoArchive { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Archive.NoArchive"); } }
        }

        /// <summary>
        /// This class uses its own OK and Cancel keys, separate from SettingsWindow.OK and
        /// Catalog.Cancel. Each dialog's button text can therefore be translated on its own.
        /// </summary>
        public static class ArchiveLite
        {
            /// <summary>
            /// This is one of five getters named exactly Title, in ArchiveLite,
            /// FacePatternsConfigurator, GroupManagement, MainWindow and SettingsWindow. Each reads
            /// a key such as "FaceRecognitionPlugin.ArchiveLite.Title", so every title is
            /// translated separately.
            /// </summary>
            public static string Title { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.ArchiveLite.Title"); } }
            /// <summary>
            /// Tip is the only member named exactly Tip in this class. Longer texts elsewhere carry
            /// Hint or Tooltip in their names, such as FacePatternsConfigurator.Hint and
            /// Reports.IsAlarmTooltip.
            /// </summary>
            public static string Tip { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.ArchiveLite.Tip"); } }
            public static string OK { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.ArchiveLite.OK"); } }
            public static string Cancel { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.ArchiveLite.Cancel"); } }
        }

        /// <summary>
        /// ChannelCheckTree holds two keys, All and Clear, under
        /// "FaceRecognitionPlugin.ChannelCheckTree.". Neither reads the top-level Channels entry.
        /// </summary>
        public static class ChannelCheckTree
        {
            /// <summary>
            /// ChannelCheckTree.All is separate from FaceInfoVisualizer.MenuHeaderAll,
            /// FaceInfoVisualizer.AllInfo and Reports.Any, so the word can differ between this
            /// section and the others.
            /// </summary>
            public static string All { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.ChannelCheckTree.All"); } }
            /// <summary>
            /// Clear here is distinct from Reports.ClearFilters and Catalog.ClearFilters. Those two
            /// share a property name but still read two keys.
            /// </summary>
            public static string Clear { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.ChannelCheckTree.Clear"); } }
        }

        /// <summary>
        /// FaceInfoVisualizer keys use the prefix "FaceRecognitionPlugin.FaceInfoVisualizer.". Its
        /// MenuHeader getters and its OwnerInfo, TimeInfo, AllInfo and OnlyFace getters are all
        /// flat members of this one class.
        /// </summary>
        public static class FaceInfoVisualizer
        {
            /// <summary>
            /// MenuHeaderMain, MenuHeaderIntersept, MenuHeaderAll and MenuHeaderRecognized share a
            /// name stem, but each is its own entry. A new header needs a new property and a new
            /// resource entry with the matching key.
            /// </summary>
            public static string MenuHeaderMain { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FaceInfoVisualizer.MenuHeaderMain"); } }
            /// <summary>
            /// The key carries the same spelling as the property. Correcting one side alone makes
            /// the two stop matching.
            /// </summary>
            public static string MenuHeaderIntersept { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FaceInfoVisualizer.MenuHeaderIntersept"); } }
            public static string MenuHeaderAll { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FaceInfoVisualizer.MenuHeaderAll"); } }
            /// <summary>
            /// MenuHeaderRecognized is separate from Visualiser.OnlyRecognFaces and
            /// FiltersControl.cbOnlyIdentFaces, which read keys under their own prefixes.
            /// </summary>
            public static string MenuHeaderRecognized { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FaceInfoVisualizer.MenuHeaderRecognized"); } }
            /// <summary>
            /// ShowNoneFaces does not reuse the top-level Show key. Its whole name is the last key
            /// segment: "FaceRecognitionPlugin.FaceInfoVisualizer.ShowNoneFaces".
            /// </summary>
            public static string ShowNoneFaces { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FaceInfoVisualizer.ShowNoneFaces"); } }
            /// <summary>
            /// OwnerInfo, TimeInfo, AllInfo and OnlyFace are four independent entries. This class
            /// holds no mapping from a mode value to one of them.
            /// </summary>
            public static string OwnerInfo { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FaceInfoVisualizer.OwnerInfo"); } }
            public static string TimeInfo { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FaceInfoVisualizer.TimeInfo"); } }
            public static string AllInfo { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FaceInfoVisualizer.AllInfo"); } }
            public static string OnlyFace { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FaceInfoVisualizer.OnlyFace"); } }
        }

        /// <summary>
        /// FacePatternsConfigurator keys sit under
        /// "FaceRecognitionPlugin.FacePatternsConfigurator.". Its Title and Label names also appear
        /// in other sections, but each literal here keeps its lookup on this prefix.
        /// </summary>
        public static class FacePatternsConfigurator
        {
            public static string Title { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FacePatternsConfigurator.Title"); } }
            public static string Label { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FacePatternsConfigurator.Label"); } }
            /// <summary>
            /// bAddRecord and bAddRecordArc differ only by the Arc suffix. The b prefix, as in
            /// bDelRecord, is part of each literal and must be kept.
            /// </summary>
            public static string bAddRecord { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FacePatternsConfigurator.bAddRecord"); } }
            public static string bAddRecordArc { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FacePatternsConfigurator.bAddRecordArc"); } }
            public static string bDelRecord { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FacePatternsConfigurator.bDelRecord"); } }
            public static string Hint { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FacePatternsConfigurator.Hint"); } }
        }

        /// <summary>
        /// FiltersControl keys sit under "FaceRecognitionPlugin.FiltersControl.". Its Surname, Name
        /// and Patronymic differ in wording from Catalog's LastName, FirstName and Patronymic and
        /// read separate entries.
        /// </summary>
        public static class FiltersControl
        {
            /// <summary>
            /// The rb and cb prefixes are part of the key names and must stay with them.
            /// </summary>
            public static string rbLastEvents { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.rbLastEvents"); } }
            /// <summary>
            /// rbLastEvents and rbSetDTInterval are two entries that share the rb prefix. TimeFirst
            /// and TimeLast further down are further keys in the same section.
            /// </summary>
            public static string rbSetDTInterval { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.rbSetDTInterval"); } }
            /// <summary>
            /// cbOnlyIdentFaces and cbOnlyNotIdentFaces differ in name only by Not. Each getter
            /// passes its own literal, so the two texts never depend on one another.
            /// </summary>
            public static string cbOnlyIdentFaces { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.cbOnlyIdentFaces"); } }
            public static string cbOnlyNotIdentFaces { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.cbOnlyNotIdentFaces"); } }
            public static string Apply { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.Apply"); } }
            public static string Reset { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.Reset"); } }
            /// <summary>
            /// The key uses lower-case "info". It is a separate entry from "AdditionalInfo" in the
            /// other sections.
            /// </summary>
            public static string Additionalinfo { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.Additionalinfo"); } }
            public static string Surname { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.Surname"); } }
            /// <summary>
            /// FiltersControl.Name is one of three getters named Name, with SettingsWindow.Name and
            /// Catalog.Name. Their keys differ only in the section segment.
            /// </summary>
            public static string Name { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.Name"); } }
            public static string Patronymic { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.Patronymic"); } }
            public static string Channels { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.Channels"); } }
            /// <summary>
            /// TimeFirst and TimeLast are a pair by name but two independent entries. Nothing here
            /// orders them, and the top-level Time key is not part of either.
            /// </summary>
            public static string TimeFirst { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.TimeFirst"); } }
            public static string TimeLast { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.TimeLast"); } }
            public static string Presets { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.Presets"); } }
            public static string Groups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.Groups"); } }
            /// <summary>
            /// NoGroup is distinct from Catalog.DefaultGroup and from the Groups key just above.
            /// Each read passes its own full literal.
            /// </summary>
            public static string NoGroup { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FiltersControl.NoGroup"); } }
        }

        /// <summary>
        /// This class holds only one key, under the prefix "FaceRecognitionPlugin.FrameViewer".
        /// </summary>
        public static class FrameViewer
        {
            /// <summary>
            /// tbNoFrame reads "FaceRecognitionPlugin.FrameViewer.tbNoFrame". The tb prefix is part
            /// of the key, as rb and cb are in FiltersControl.
            /// </summary>
            public static string tbNoFrame { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.FrameViewer.tbNoFrame"); } }
        }

        /// <summary>
        /// GroupManagement keys sit under "FaceRecognitionPlugin.GroupManagement.". Add, Edit and
        /// Delete here are separate from Catalog.AddRecord, Catalog.EditRecord and
        /// Catalog.RemoveRecord.
        /// </summary>
        public static class GroupManagement
        {
            public static string Title { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.GroupManagement.Title"); } }
            public static string Add { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.GroupManagement.Add"); } }
            /// <summary>
            /// groupColorPicker starts with a lower-case letter and cbGenerateAlarm carries a cb
            /// prefix. Both names are copied into their keys exactly as written.
            /// </summary>
            public static string groupColorPicker { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.GroupManagement.groupColorPicker"); } }
            public static string cbGenerateAlarm { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.GroupManagement.cbGenerateAlarm"); } }
            public static string Edit { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.GroupManagement.Edit"); } }
            public static string Delete { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.GroupManagement.Delete"); } }
        }

        /// <summary>
        /// Within MainWindow the property names Observe and Catalog hide the nested classes of the
        /// same names. Code written inside MainWindow must say FaceRecognitionPlugin.Observe or
        /// FaceRecognitionPlugin.Catalog to reach those classes.
        /// </summary>
        public static class MainWindow
        {
            public static string Title { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MainWindow.Title"); } }
            /// <summary>
            /// MainWindow.Observe reads "FaceRecognitionPlugin.MainWindow.Observe", not a key under
            /// the Observe class. The Observe class has its own prefix,
            /// "FaceRecognitionPlugin.Observe.".
            /// </summary>
            public static string Observe { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MainWindow.Observe"); } }
            /// <summary>
            /// ArchiveFull is separate from ArchiveLite.Title and from the Archive class keys, so
            /// the full and lite forms read different entries.
            /// </summary>
            public static string ArchiveFull { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MainWindow.ArchiveFull"); } }
            /// <summary>
            /// MainWindow.Catalog returns one string for its own key, while the Catalog class holds
            /// many keys under "FaceRecognitionPlugin.Catalog.". The property and the class share a
            /// name but no entry.
            /// </summary>
            public static string Catalog { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MainWindow.Catalog"); } }
            /// <summary>
            /// CommonTitle and Title are two separate MainWindow keys. Neither getter builds on the
            /// other's text.
            /// </summary>
            public static string CommonTitle { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MainWindow.CommonTitle"); } }
        }

        /// <summary>
        /// MetaInfoControl keys sit under "FaceRecognitionPlugin.MetaInfoControl.". Its UserId,
        /// LastName and AdditionalInfo repeat names from other sections but read their own entries.
        /// </summary>
        public static class MetaInfoControl
        {
            public static string Card { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControl.Card"); } }
            /// <summary>
            /// bSetFace, like bApply lower down, keeps its b prefix in the key. SelectFace at the
            /// top level is a separate entry.
            /// </summary>
            public static string bSetFace { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControl.bSetFace"); } }
            public static string UserId { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControl.UserId"); } }
            /// <summary>
            /// CompanyName, Job and Phone are defined only in this section, so each of these keys
            /// has a single getter.
            /// </summary>
            public static string CompanyName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControl.CompanyName"); } }
            public static string Job { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControl.Job"); } }
            public static string Phone { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControl.Phone"); } }
            /// <summary>
            /// cbGroups is separate from the seven getters named groups or Groups. The cb prefix
            /// makes its key "FaceRecognitionPlugin.MetaInfoControl.cbGroups".
            /// </summary>
            public static string cbGroups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControl.cbGroups"); } }
            public static string GroupManage { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControl.GroupManage"); } }
            public static string AdditionalInfo { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControl.AdditionalInfo"); } }
            public static string bApply { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControl.bApply"); } }
            /// <summary>
            /// This section has a LastName key but no FirstName or Patronymic key of its own.
            /// </summary>
            public static string LastName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControl.LastName"); } }
        }

        /// <summary>
        /// MetaInfoControlRT has its own key prefix. Its GroupManage entry is separate from
        /// MetaInfoControl.GroupManage, even though both have the same property name.
        /// </summary>
        public static class MetaInfoControlRT
        {
            public static string GroupManage { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControlRT.GroupManage"); } }
            /// <summary>
            /// AddToCatalog here and Visualiser.AddToCatalog share a property name but read keys
            /// under different prefixes, so the two can be worded differently.
            /// </summary>
            public static string AddToCatalog { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControlRT.AddToCatalog"); } }
            /// <summary>
            /// GoCatalog is spelled differently from Visualiser.GoToCatalog. Both names are copied
            /// into their keys, so each spelling stays with its own entry.
            /// </summary>
            public static string GoCatalog { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControlRT.GoCatalog"); } }
            /// <summary>
            /// MetaInfoControlRT.FullName is the fourth FullName key. This section has no separate
            /// last-name, first-name or patronymic entries.
            /// </summary>
            public static string FullName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.MetaInfoControlRT.FullName"); } }
        }

        /// <summary>
        /// The Observe class holds two keys under "FaceRecognitionPlugin.Observe.". They are
        /// unrelated to MainWindow.Observe, whose key carries the MainWindow segment.
        /// </summary>
        public static class Observe
        {
            /// <summary>
            /// btnRealTime starts with a lower-case letter while BtnArchive below starts with an
            /// upper-case one. Each key copies its property's case exactly, so making the names
            /// consistent would change one of the two lookups.
            /// </summary>
            public static string btnRealTime { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Observe.btnRealTime"); } }
            public static string BtnArchive { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Observe.BtnArchive"); } }
        }

        public static class PageSelector
        {
            /// <summary>
            /// These three keys are named as a begin part, a middle part and an end part. Any
            /// caller that joins them relies on the order Begin, cbRecordPerPage, End.
            /// </summary>
            public static string cbRecordPerPageHintBegin { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.PageSelector.cbRecordPerPageHintBegin"); } }
            /// <summary>
            /// This getter returns the middle part alone and adds no spacing. Separators between
            /// the three parts can come only from the resource texts or from the caller that joins
            /// them.
            /// </summary>
            public static string cbRecordPerPage { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.PageSelector.cbRecordPerPage"); } }
            public static string cbRecordPerPageHintEnd { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.PageSelector.cbRecordPerPageHintEnd"); } }
        }

        /// <summary>
        /// SettingsWindow keys sit under "FaceRecognitionPlugin.SettingsWindow.". Its OK and Name
        /// members have namesakes in ArchiveLite, FiltersControl and Catalog that read different
        /// entries.
        /// </summary>
        public static class SettingsWindow
        {
            public static string Title { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.Title"); } }
            /// <summary>
            /// IndexationParams, RecognParams and DBParams are three separate keys. RecognParams
            /// and DBParams appear in their literals exactly as spelled here.
            /// </summary>
            public static string IndexationParams { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.IndexationParams"); } }
            public static string RecognParams { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.RecognParams"); } }
            public static string DBParams { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.DBParams"); } }
            public static string DefaultSettings { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.DefaultSettings"); } }
            public static string OK { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.OK"); } }
            /// <summary>
            /// MinSize, FromFrame and MaxSize are three independent entries, and Percent further
            /// down is a fourth. This class does not combine them.
            /// </summary>
            public static string MinSize { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.MinSize"); } }
            public static string FromFrame { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.FromFrame"); } }
            public static string MaxSize { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.MaxSize"); } }
            public static string SetInteractive { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.SetInteractive"); } }
            public static string Percent { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.Percent"); } }
            /// <summary>
            /// Balance, Speed and Accuracy are three separate keys. SettingsWindow.Accuracy is
            /// distinct from Reports.Accuracy, which reads under the Reports prefix.
            /// </summary>
            public static string Balance { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.Balance"); } }
            public static string Speed { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.Speed"); } }
            public static string Accuracy { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.Accuracy"); } }
            /// <summary>
            /// The key uses "BD", as the property name does. The two must match exactly.
            /// </summary>
            public static string LocalBD { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.LocalBD"); } }
            /// <summary>
            /// DedicatedBD pairs with LocalBD by name only. Both end in BD in the property and in
            /// the key.
            /// </summary>
            public static string DedicatedBD { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.DedicatedBD"); } }
            /// <summary>
            /// Port, Name and Pass sit next to IPadress as separate keys. SettingsWindow.Name reads
            /// its own entry, not FiltersControl.Name or Catalog.Name.
            /// </summary>
            public static string Port { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.Port"); } }
            public static string Name { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.Name"); } }
            public static string Pass { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.Pass"); } }
            /// <summary>
            /// The key is spelled the same way as the property name.
            /// </summary>
            public static string IPadress { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.IPadress"); } }
            /// <summary>
            /// ModuleNotFound is separate from the top-level ModuleName. The two keys differ both
            /// in their last segment and in the SettingsWindow segment.
            /// </summary>
            public static string ModuleNotFound { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.ModuleNotFound"); } }
            public static string SetFaceSize { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.SetFaceSize"); } }
            /// <summary>
            /// FetchingInfoFromServer, CheckingInProgress, Success and ServerIsNotAvailable are
            /// four independent entries. No getter here picks one of them from a status value.
            /// </summary>
            public static string FetchingInfoFromServer { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.FetchingInfoFromServer"); } }
            public static string RecognitionConfidence { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.RecognitionConfidence"); } }
            public static string CheckingInProgress { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.CheckingInProgress"); } }
            public static string Success { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.Success"); } }
            /// <summary>
            /// ServerIsNotAvailable is separate from the top-level ServerFail and from
            /// Reports.ServerIsBusy, so each place has its own server message entry.
            /// </summary>
            public static string ServerIsNotAvailable { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.ServerIsNotAvailable"); } }
            /// <summary>
            /// The literal, not the enclosing class, decides the key. Moving this property into
            /// FiltersControl without editing the string would keep reading
            /// "FaceRecognitionPlugin.SettingsWindow.NoTimeFilter".
            /// </summary>
            public static string NoTimeFilter { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.NoTimeFilter"); } }
            /// <summary>
            /// The mixed case Db here differs from DBParams and LocalBD above, because each key
            /// copies its own property's letters.
            /// </summary>
            public static string DbIdInvalidMessage { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.SettingsWindow.DbIdInvalidMessage"); } }
        }

        /// <summary>
        /// WaitDialog holds a single key, Label, under "FaceRecognitionPlugin.WaitDialog.".
        /// FacePatternsConfigurator.Label is a second Label getter with its own entry.
        /// </summary>
        public static class WaitDialog
        {
            public static string Label { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.WaitDialog.Label"); } }
        }

        /// <summary>
        /// The class and its keys use the spelling "Visualiser", while FaceInfoVisualizer uses
        /// "Visualizer". Both spellings are live key prefixes and must not be unified in only one
        /// place.
        /// </summary>
        public static class Visualiser
        {
            /// <summary>
            /// GoToReports and GoToCatalog are distinct keys under the Visualiser prefix. No getter
            /// here reads a key from the Reports or Catalog prefixes.
            /// </summary>
            public static string GoToReports { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.GoToReports"); } }
            public static string GoToCatalog { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.GoToCatalog"); } }
            public static string AddToCatalog { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.AddToCatalog"); } }
            /// <summary>
            /// Save and Cancel under Visualiser are separate entries. Three Cancel getters exist,
            /// in Visualiser, ArchiveLite and Catalog, each on its own prefix.
            /// </summary>
            public static string Save { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.Save"); } }
            public static string Cancel { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.Cancel"); } }
            public static string AutoSelection { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.AutoSelection"); } }
            /// <summary>
            /// OnlyRecognFaces appears in the key
            /// "FaceRecognitionPlugin.Visualiser.OnlyRecognFaces" exactly as spelled.
            /// FiltersControl.cbOnlyIdentFaces is a different entry.
            /// </summary>
            public static string OnlyRecognFaces { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.OnlyRecognFaces"); } }
            public static string ViewMode { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.ViewMode"); } }
            public static string PanelEnabled { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.PanelEnabled"); } }
            /// <summary>
            /// Settings and ViewerSettings are two Visualiser keys. SettingsWindow.Title is a
            /// third, separate key under its own prefix.
            /// </summary>
            public static string Settings { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.Settings"); } }
            public static string Header { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.Header"); } }
            public static string ViewerSettings { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.ViewerSettings"); } }
            /// <summary>
            /// LicenseErrorHeader and LicenseError form one header-and-body pair, as do
            /// LoadDbErrorHeader and LoadDbError. Each half is translated on its own.
            /// </summary>
            public static string LicenseErrorHeader { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.LicenseErrorHeader"); } }
            public static string LicenseError { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.LicenseError"); } }
            public static string LoadDbErrorHeader { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.LoadDbErrorHeader"); } }
            public static string LoadDbError { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.LoadDbError"); } }
            /// <summary>
            /// Error texts in this class come in pairs of a Header key and a body key.
            /// GpuErrorHeader has no body key in this class.
            /// </summary>
            public static string NNEngineErrorHeader { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.NNEngineErrorHeader"); } }
            public static string NNEngineError { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.NNEngineError"); } }
            public static string GpuErrorHeader { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.GpuErrorHeader"); } }
            /// <summary>
            /// CacheLoading is separate from Catalog.Loading and WaitDialog.Label, so each
            /// context's waiting text is its own entry.
            /// </summary>
            public static string CacheLoading { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.CacheLoading"); } }
            public static string ReplicationError { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.ReplicationError"); } }
            /// <summary>
            /// ShowFaceRects is distinct from FaceInfoVisualizer.ShowNoneFaces and from the
            /// top-level Show key.
            /// </summary>
            public static string ShowFaceRects { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Visualiser.ShowFaceRects"); } }
        }

        /// <summary>
        /// Reports keys all start with "FaceRecognitionPlugin.Reports.". Besides Time, Groups,
        /// Channels and Export, members such as Accuracy, Face and ClearFilters share names with
        /// keys in other sections but never read those keys.
        /// </summary>
        public static class Reports
        {
            public static string Time { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Time"); } }
            /// <summary>
            /// Reports.Face and Catalog.Face read separate keys. FaceDetection further down is a
            /// third, unrelated entry.
            /// </summary>
            public static string Face { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Face"); } }
            public static string Channel { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Channel"); } }
            public static string Groups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Groups"); } }
            public static string FullName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.FullName"); } }
            public static string AdditionalInfo { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.AdditionalInfo"); } }
            public static string Accuracy { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Accuracy"); } }
            /// <summary>
            /// AddArchive, EditCatalog, AddCatalog and RefreshCatalog are Reports keys even though
            /// some names mention the catalog. They do not read Catalog.AddRecord or
            /// Catalog.EditRecord.
            /// </summary>
            public static string AddArchive { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.AddArchive"); } }
            public static string EditCatalog { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.EditCatalog"); } }
            public static string AddCatalog { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.AddCatalog"); } }
            public static string RefreshCatalog { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.RefreshCatalog"); } }
            /// <summary>
            /// FilterTime, FilterBase and ClearFilters are separate entries. FilterBase appears in
            /// its literal exactly as spelled.
            /// </summary>
            public static string FilterTime { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.FilterTime"); } }
            public static string FilterBase { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.FilterBase"); } }
            public static string ClearFilters { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ClearFilters"); } }
            /// <summary>
            /// RefreshCatalogTooltip and IsAlarmTooltip are separate from their plain partners
            /// RefreshCatalog and IsAlarm. The Tooltip suffix is copied into each key.
            /// </summary>
            public static string RefreshCatalogTooltip { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.RefreshCatalogTooltip"); } }
            public static string IsAlarm { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.IsAlarm"); } }
            public static string IsAlarmTooltip { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.IsAlarmTooltip"); } }
            /// <summary>
            /// ExportStarting, StartExport, CloseExport, Export, ExportHeader, ExportData and
            /// ExportDataError are seven distinct Reports keys. The top-level Export and
            /// ExportTitle are two more outside this prefix.
            /// </summary>
            public static string ExportStarting { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ExportStarting"); } }
            public static string StartExport { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.StartExport"); } }
            public static string CloseExport { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.CloseExport"); } }
            public static string Export { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Export"); } }
            public static string ExportHeader { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ExportHeader"); } }
            /// <summary>
            /// These SaveDialog keys hold the file name, title, filter and error text for the
            /// export save dialog. The text stored under SaveDialogFilter is passed wherever the
            /// caller uses it, so its format is set by the resource entry, not here.
            /// </summary>
            public static string SaveDialogFileName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.SaveDialogFileName"); } }
            public static string SaveDialogTitle { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.SaveDialogTitle"); } }
            public static string SaveDialogFilter { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.SaveDialogFilter"); } }
            public static string SaveDialogErrorMsg { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.SaveDialogErrorMsg"); } }

            /// <summary>
            /// These keys end in "Lower", such as UnknownLower, FromLower and ToLower. Their
            /// phrases are meant to appear inside a sentence rather than at its start.
            /// </summary>
            public static string FacesForThePast { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.FacesForThePast"); } }
            public static string UnknownLower { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.UnknownLower"); } }
            public static string FromLower { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.FromLower"); } }
            public static string ToLower { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ToLower"); } }
            /// <summary>
            /// TotalRec, TotalUnk, UnkCntNote and ReportNote are independent entries. No getter
            /// formats a count into its text.
            /// </summary>
            public static string TotalRec { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.TotalRec"); } }
            /// <summary>
            /// The key keeps the same spelling as the property name.
            /// </summary>
            public static string FilterRecogizedOnly { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.FilterRecogizedOnly"); } }
            public static string TotalUnk { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.TotalUnk"); } }
            public static string UnkCntNote { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.UnkCntNote"); } }
            public static string DetailReport { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.DetailReport"); } }
            public static string ReportNote { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ReportNote"); } }
            /// <summary>
            /// FromGroups and FromGroup are plural and singular keys. Neither getter takes a count,
            /// so choosing between them is up to the caller.
            /// </summary>
            public static string FromGroups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.FromGroups"); } }
            public static string FromGroup { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.FromGroup"); } }
            /// <summary>
            /// TitleLight, TitleComplete and TitleVisitors are three Reports title keys.
            /// WorkTimeTrackingComplete and WorkTimeTrackingLight further down repeat the Complete
            /// and Light endings under other names.
            /// </summary>
            public static string TitleLight { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.TitleLight"); } }
            /// <summary>
            /// Gender and emotion values appear in more than one form, for example Female and
            /// Women, Male and Men, and GenderMan and GenderWoman. Each form is a separate key, so
            /// a change in wording has to be made in every form used.
            /// </summary>
            public static string Gender { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Gender"); } }
            /// <summary>
            /// Age is separate from the four age-band keys Young, Adult, MiddleAge and Old further
            /// down. Each is its own entry.
            /// </summary>
            public static string Age { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Age"); } }
            public static string TitleComplete { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.TitleComplete"); } }
            public static string ImageNotProcessed { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ImageNotProcessed"); } }
            public static string UnknownGender { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.UnknownGender"); } }
            public static string Female { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Female"); } }
            public static string Male { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Male"); } }
            public static string ServerIsBusy { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ServerIsBusy"); } }
            /// <summary>
            /// Visitors, UniqueVisitors and TotalVisitors are three keys. AllVisitorsReportType,
            /// TypeOfVisitorsReport and TitleVisitors add three more with Visitors in the name.
            /// </summary>
            public static string Visitors { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Visitors"); } }
            public static string UniqueVisitors { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.UniqueVisitors"); } }
            public static string TotalVisitors { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.TotalVisitors"); } }
            public static string InvalidInputParams { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.InvalidInputParams"); } }
            public static string Men { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Men"); } }
            public static string Women { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Women"); } }
            /// <summary>
            /// ExcludeGroups and ExcludingGroups differ only in the verb form. Both forms are
            /// copied into their literals, so each reads its own entry.
            /// </summary>
            public static string ExcludeGroups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ExcludeGroups"); } }
            /// <summary>
            /// Young, Adult, MiddleAge and Old are four consecutive keys in the Reports section.
            /// Nothing in these getters sets the order in which they are shown.
            /// </summary>
            public static string Young { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Young"); } }
            public static string Adult { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Adult"); } }
            public static string MiddleAge { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.MiddleAge"); } }
            public static string Old { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Old"); } }
            public static string AllVisitorsReportType { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.AllVisitorsReportType"); } }
            public static string TypeOfVisitorsReport { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.TypeOfVisitorsReport"); } }
            public static string Channels { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Channels"); } }
            /// <summary>
            /// Any and Empty are short words under the Reports prefix. A translation here does not
            /// change ChannelCheckTree.All or similar words elsewhere.
            /// </summary>
            public static string Any { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Any"); } }
            public static string Empty { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Empty"); } }
            /// <summary>
            /// MenAndWomen is its own entry, not built from Men and Women, so it can be worded
            /// independently of them.
            /// </summary>
            public static string MenAndWomen { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.MenAndWomen"); } }
            public static string ExcludingGroups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ExcludingGroups"); } }
            public static string Step { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Step"); } }
            public static string MessageNoChannels { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.MessageNoChannels"); } }
            public static string ServerResponseNotCorrect { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ServerResponseNotCorrect"); } }
            public static string TitleVisitors { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.TitleVisitors"); } }
            public static string ExportData { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ExportData"); } }
            public static string ExportDataError { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ExportDataError"); } }
            public static string FaceDetection { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.FaceDetection"); } }
            /// <summary>
            /// Sample (singular) here and Catalog.Samples (plural) are separate entries under
            /// different prefixes.
            /// </summary>
            public static string Sample { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Sample"); } }
            public static string GenderMan { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.GenderMan"); } }
            public static string GenderWoman { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.GenderWoman"); } }
            /// <summary>
            /// Numbered hint keys such as SampleImageHint1 and SampleImageHint2 are separate
            /// entries. Callers choose which ones to show and in what order.
            /// </summary>
            public static string SampleImageHint1 { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.SampleImageHint1"); } }
            public static string SampleImageHint2 { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.SampleImageHint2"); } }
            public static string SearchByPhoto { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.SearchByPhoto"); } }
            /// <summary>
            /// WorkTimeTracking, MinTimeSpentInZone, HourAndMinute and Minute are separate keys.
            /// HourAndMinute and Minute come back as plain text, and no getter inserts a number
            /// into them.
            /// </summary>
            public static string WorkTimeTracking { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.WorkTimeTracking"); } }
            public static string MinTimeSpentInZone { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.MinTimeSpentInZone"); } }
            public static string HourAndMinute { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.HourAndMinute"); } }
            public static string Minute { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Minute"); } }
            public static string WorkTimeTrackingComplete { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.WorkTimeTrackingComplete"); } }
            public static string WorkTimeTrackingLight { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.WorkTimeTrackingLight"); } }
            public static string ScheduledReportGroupsError { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ScheduledReportGroupsError"); } }
            public static string Emotions { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.Emotions"); } }
            public static string PositiveEmotion { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.PositiveEmotion"); } }
            public static string NeutralEmotion { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.NeutralEmotion"); } }
            public static string NegativeEmotion { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.NegativeEmotion"); } }
            public static string UnknownEmotion { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.UnknownEmotion"); } }
            public static string ReportTitle { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.ReportTitle"); } }
            public static string SubHeaderText { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Reports.SubHeaderText"); } }
        }

        /// <summary>
        /// Catalog holds a nested class, FaceGroupsReport. Its keys therefore have three segments:
        /// "FaceRecognitionPlugin.Catalog.FaceGroupsReport.&lt;Property&gt;".
        /// </summary>
        public static class Catalog
        {
            public static string Face { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Face"); } }
            public static string FullName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FullName"); } }
            public static string Groups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Groups"); } }
            public static string AdditionalInfo { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.AdditionalInfo"); } }
            public static string SelectRow { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.SelectRow"); } }
            /// <summary>
            /// AddRecord, EditRecord and RemoveRecord are separate from AddingRecord, RecordEditing
            /// and SureRemoveRecord further down. Each of the six has its own key.
            /// </summary>
            public static string AddRecord { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.AddRecord"); } }
            public static string EditRecord { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.EditRecord"); } }
            public static string RemoveRecord { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.RemoveRecord"); } }
            /// <summary>
            /// StartEditingGroups, GroupsEditing, EditingGroup and SureRemoveGroup are four
            /// independent group-editing keys under the Catalog prefix.
            /// </summary>
            public static string StartEditingGroups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.StartEditingGroups"); } }
            public static string Search { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Search"); } }
            public static string Filters { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Filters"); } }
            public static string LastName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.LastName"); } }
            public static string FirstName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FirstName"); } }
            public static string Patronymic { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Patronymic"); } }
            public static string ClearFilters { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.ClearFilters"); } }
            public static string BuildReport { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.BuildReport"); } }
            public static string Choose { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Choose"); } }
            /// <summary>
            /// Catalog.Loading is distinct from Visualiser.CacheLoading and WaitDialog.Label.
            /// </summary>
            public static string Loading { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Loading"); } }
            public static string Samples { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Samples"); } }
            public static string NeedAddPhoto { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.NeedAddPhoto"); } }
            public static string AddPhoto { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.AddPhoto"); } }
            /// <summary>
            /// DefaultFirstName, DefaultLastName, DeafultPatronymic and DefaultGroup read four
            /// entries. The patronymic member's name, DeafultPatronymic, appears letter for letter
            /// in its literal.
            /// </summary>
            public static string DefaultFirstName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.DefaultFirstName"); } }
            public static string DefaultLastName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.DefaultLastName"); } }
            public static string DeafultPatronymic { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.DeafultPatronymic"); } }
            public static string DefaultGroup { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.DefaultGroup"); } }
            /// <summary>
            /// The Dots variants, such as GroupsDots and LastNameDots, are separate keys from the
            /// plain labels, so each can carry its own punctuation.
            /// </summary>
            public static string GroupsDots { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.GroupsDots"); } }
            public static string LastNameDots { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.LastNameDots"); } }
            public static string FirstNameDots { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FirstNameDots"); } }
            public static string PatronymicDots { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.PatronymicDots"); } }
            public static string AdditionalInfoDots { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.AdditionalInfoDots"); } }
            public static string Cancel { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Cancel"); } }
            /// <summary>
            /// GroupName here, and GroupName1 and GroupName2 further down, are three keys. Color
            /// and ColorDots below follow the same plain and Dots split as the name fields.
            /// </summary>
            public static string GroupName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.GroupName"); } }
            public static string Color { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Color"); } }
            public static string EditingGroup { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.EditingGroup"); } }
            public static string ColorDots { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.ColorDots"); } }
            public static string Name { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Name"); } }
            /// <summary>
            /// Intercepting and Intercept are two separate Catalog keys.
            /// FaceInfoVisualizer.MenuHeaderIntersept is a third, spelled as its property is.
            /// </summary>
            public static string Intercepting { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Intercepting"); } }
            public static string RefreshRecord { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.RefreshRecord"); } }
            public static string AddingRecord { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.AddingRecord"); } }
            public static string SureRemoveRecord { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.SureRemoveRecord"); } }
            public static string RecordEditing { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.RecordEditing"); } }
            public static string ErrorAdding { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.ErrorAdding"); } }
            public static string SureRemoveGroup { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.SureRemoveGroup"); } }
            public static string Wait { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Wait"); } }
            public static string GroupsEditing { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.GroupsEditing"); } }
            public static string StartFilter { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.StartFilter"); } }
            public static string Intercept { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Intercept"); } }
            /// <summary>
            /// GroupName1 and GroupName2 are separate keys from GroupName. Each has its own
            /// resource entry.
            /// </summary>
            public static string GroupName1 { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.GroupName1"); } }
            public static string GroupName2 { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.GroupName2"); } }
            public static string HelpAddingFromArchive { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.HelpAddingFromArchive"); } }
            public static string ErrorAddingNoArchive { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.ErrorAddingNoArchive"); } }
            /// <summary>
            /// DataBaseLight and DataBaseComplete, like Reports.TitleLight and TitleComplete, come
            /// in Light and Complete forms that are each a separate entry.
            /// </summary>
            public static string DataBaseLight { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.DataBaseLight"); } }
            public static string ErrorIndexesGeneral { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.ErrorIndexesGeneral"); } }
            public static string DataBaseComplete { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.DataBaseComplete"); } }
            /// <summary>
            /// Medium, UpperMiddle, High and Maximum are listed here as consecutive keys. The order
            /// in which they appear on screen is set by the code that reads them, not by this
            /// class.
            /// </summary>
            public static string Medium { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Medium"); } }
            public static string UpperMiddle { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.UpperMiddle"); } }
            public static string High { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.High"); } }
            public static string Maximum { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Maximum"); } }
            public static string ProcessingImage { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.ProcessingImage"); } }
            public static string FaceFound { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceFound"); } }
            /// <summary>
            /// LandMarksHint1 and LandMarksHint2 are two separate entries under this section's key
            /// prefix.
            /// </summary>
            public static string LandMarksHint1 { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.LandMarksHint1"); } }
            public static string LandMarksHint2 { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.LandMarksHint2"); } }
            public static string UseForSearch { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.UseForSearch"); } }
            public static string EditRecordInDatabase { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.EditRecordInDatabase"); } }
            public static string CreateRecord { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.CreateRecord"); } }
            public static string AddPhotoToRecord { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.AddPhotoToRecord"); } }
            public static string TooManyFaces { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.TooManyFaces"); } }
            public static string RecordsAreEmpty { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.RecordsAreEmpty"); } }
            public static string OpenArchive { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.OpenArchive"); } }
            /// <summary>
            /// ExportPhoto, ExportPhotoSuccess, ExportPhotoOpenPhoto, ExportPhotoFromDatabase and
            /// ExportError are five Catalog keys. Reports keeps its own export keys, so
            /// photo-export and report-export wording are translated apart.
            /// </summary>
            public static string ExportPhoto { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.ExportPhoto"); } }
            public static string ExportPhotoSuccess { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.ExportPhotoSuccess"); } }
            public static string ExportPhotoOpenPhoto { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.ExportPhotoOpenPhoto"); } }
            public static string ExportPhotoFromDatabase { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.ExportPhotoFromDatabase"); } }
            public static string ExportError { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.ExportError"); } }
            public static string PhotoConfirmed { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.PhotoConfirmed"); } }
            public static string GroupsAlarmHint { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.GroupsAlarmHint"); } }
            public static string SimilarPersonFound { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.SimilarPersonFound"); } }
            /// <summary>
            /// NewRecordsFirst, OldRecordsFirst, FromBeginningAlphabet and FromEndAlphabet are four
            /// entries that sit with the Sorting key below. The getters return text only and do no
            /// sorting.
            /// </summary>
            public static string NewRecordsFirst { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.NewRecordsFirst"); } }
            public static string OldRecordsFirst { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.OldRecordsFirst"); } }
            public static string FromBeginningAlphabet { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FromBeginningAlphabet"); } }
            public static string FromEndAlphabet { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FromEndAlphabet"); } }
            public static string Sorting { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.Sorting"); } }
            /// <summary>
            /// GroupOperations, AddInGroups and RemoveFromGroups are three keys.
            /// DeleteSelectedRecordsMessage is separate from SureRemoveRecord, so the two
            /// confirmations can be worded differently.
            /// </summary>
            public static string GroupOperations { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.GroupOperations"); } }
            public static string AddInGroups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.AddInGroups"); } }
            public static string RemoveFromGroups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.RemoveFromGroups"); } }
            public static string DeleteSelectedRecordsMessage { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.DeleteSelectedRecordsMessage"); } }

            /// <summary>
            /// This nested class keeps report-specific keys apart from the Reports class.
            /// Reports.ReportTitle and Reports.SubHeaderText remain separate entries from the ones
            /// here.
            /// </summary>
            public static class FaceGroupsReport
            {
                /// <summary>
                /// SaveDialogTitle, FileName and Filter here parallel Reports.SaveDialogTitle,
                /// SaveDialogFileName and SaveDialogFilter. These keys have three segments under
                /// Catalog.FaceGroupsReport, and one name differs: FileName here against
                /// SaveDialogFileName in Reports.
                /// </summary>
                public static string SaveDialogTitle { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.SaveDialogTitle"); } }
                public static string FileName { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.FileName"); } }
                /// <summary>
                /// Inside FaceGroupsReport the simple name Filter means this property, which hides
                /// the top-level Filter. Code here must write FaceRecognitionPlugin.Filter to reach
                /// that entry.
                /// </summary>
                public static string Filter { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.Filter"); } }
                /// <summary>
                /// WarningMessageBoxCaption, ReportOpenMessageBoxCaption and
                /// ReportOpenMessageBoxText are separate caption and body keys. CreatingReportError
                /// and OpeningReportError are distinct failure entries.
                /// </summary>
                public static string WarningMessageBoxCaption { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.WarningMessageBoxCaption"); } }
                public static string CreatingReportError { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.CreatingReportError"); } }
                public static string ReportOpenMessageBoxText { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.ReportOpenMessageBoxText"); } }
                public static string ReportOpenMessageBoxCaption { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.ReportOpenMessageBoxCaption"); } }
                public static string ReportTitle { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.ReportTitle"); } }
                /// <summary>
                /// DatabaseTotalRecords uses the spelling Database, while Catalog has DataBaseLight
                /// and DataBaseComplete with a capital B. The literals copy each property, so these
                /// are unrelated keys.
                /// </summary>
                public static string DatabaseTotalRecords { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.DatabaseTotalRecords"); } }
                public static string ClarificationText { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.ClarificationText"); } }
                /// <summary>
                /// OrderNumber, Groups and RecordsCount are three separate entries. Inside this
                /// nested class Groups hides both Catalog.Groups and the top-level Groups.
                /// </summary>
                public static string OrderNumber { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.OrderNumber"); } }
                public static string Groups { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.Groups"); } }
                public static string RecordsCount { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.RecordsCount"); } }
                public static string SubHeaderText { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.SubHeaderText"); } }
                public static string OpeningReportError { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Catalog.FaceGroupsReport.OpeningReportError"); } }
            }
        }

        /// <summary>
        /// The notification texts are read through the same per-call Translate lookup as the rest
        /// of this class. Each read returns the phrase for whatever language is current at that
        /// moment.
        /// </summary>
        public static class Notification
        {
            /// <summary>
            /// HumanOnSecObject, HumanInDataBase and UnrecognitionRecords are three independent
            /// entries under "FaceRecognitionPlugin.Notification.". Their names appear in the
            /// literals exactly as spelled.
            /// </summary>
            public static string HumanOnSecObject { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Notification.HumanOnSecObject"); } }
            public static string HumanInDataBase { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Notification.HumanInDataBase"); } }
            /// <summary>
            /// The key is spelled exactly like the property name.
            /// </summary>
            public static string UnrecognitionRecords { get { return LocalizationManager.Instance.Translate("FaceRecognitionPlugin.Notification.UnrecognitionRecords"); } }
        }
    }

    #pragma warning restore 1591
}
