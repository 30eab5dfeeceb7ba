/*
 * Supplies the configurator's user-interface text through read-only static string properties,
 * grouped in nested static classes. Each getter passes one fixed dotted key to
 * LocalizationManager.Instance.Translate and returns the result. No field holds the text, so every
 * read is a fresh lookup and any caching is up to LocalizationManager. In this file each key is
 * the nesting path plus the property name, for example
 * Configurator.CamDiscovery.IpAdjusting.DHCPChosen. The one order the code needs is that
 * LocalizationManager.Instance be set before any property is read, since each getter dereferences
 * it.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        /// <summary>
        /// HelpTitle and HelpText sit directly on Configurator, so their keys carry only the single
        /// Configurator prefix. A caller that shows both makes two separate Translate calls, and
        /// nothing here ties the two results together.
        /// </summary>
        public static string HelpTitle
        {
            // The key is a string literal, not built from the property name. Renaming the property
            // leaves the lookup unchanged, while editing the literal points the property at a
            // different resource entry. That entry must exist under exactly this text for the
            // lookup to find it.
            get { return LocalizationManager.Instance.Translate("Configurator.HelpTitle"); }
        }

        public static string HelpText
        {
            get { return LocalizationManager.Instance.Translate("Configurator.HelpText"); }
        }

        /// <summary>
        /// NoRights also has a top-level key. What comes back for a key with no resource entry is
        /// decided inside Translate, not by this getter, so a missing entry shows up only when the
        /// property is read.
        /// </summary>
        public static string NoRights
        {
            get { return LocalizationManager.Instance.Translate("Configurator.NoRights"); }
        }

        /// <summary>
        /// Окно апрува изменений конфигурации
        /// </summary>
        public static class ApplyCommonConfigForm
        {
            /// <summary>
            /// Each property in this nested class uses the prefix
            /// Configurator.ApplyCommonConfigForm, matching the class path. If a property is moved
            /// to another nested class, its key literal has to be edited by hand to keep that
            /// pattern, because nothing derives the prefix automatically.
            /// </summary>
            public static string ApplyConfigToServerError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ApplyCommonConfigForm.ApplyConfigToServerError"); }
            }

            public static string ApplyingConfigError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ApplyCommonConfigForm.ApplyingConfigError"); }
            }

            /// <summary>
            /// ApplyingConfigIsDone, ApplyingProcess and ConfigIsAppliedToServer are three
            /// independent entries. Which one is shown at which stage of applying a configuration
            /// is chosen by the caller, since this class holds no state or logic about that
            /// process.
            /// </summary>
            public static string ApplyingConfigIsDone
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ApplyCommonConfigForm.ApplyingConfigIsDone"); }
            }

            public static string ApplyingProcess
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ApplyCommonConfigForm.ApplyingProcess"); }
            }

            public static string ConfigIsAppliedToServer
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ApplyCommonConfigForm.ConfigIsAppliedToServer"); }
            }

            public static string ServerIsUnavailable
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ApplyCommonConfigForm.ServerIsUnavailable"); }
            }

            /// <summary>
            /// This UnknownError is a different entry from CamDiscovery.IpAdjusting.UnknownError.
            /// The two share a property name but have different keys, so a caller selects one by
            /// the enclosing class and each can be translated differently.
            /// </summary>
            public static string UnknownError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ApplyCommonConfigForm.UnknownError"); }
            }

            /// <summary>
            /// CloseConfiguratorConfirm, ChangedWasMade and ErrorsFound each read their own key. A
            /// caller composing a close-confirmation message from several of them gets whatever
            /// each entry holds, with no combined string prepared here.
            /// </summary>
            public static string CloseConfiguratorConfirm
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ApplyCommonConfigForm.CloseConfiguratorConfirm"); }
            }

            public static string ChangedWasMade
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ApplyCommonConfigForm.ChangedWasMade"); }
            }

            public static string ErrorsFound
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ApplyCommonConfigForm.ErrorsFound"); }
            }
        }

        /// <summary>
        /// Дата-сорс для выпадающих списков по дискам
        /// </summary>
        public static class ArchiveDriveDataSource
        {
            /// <summary>
            /// Members here use the prefix Configurator.ArchiveDriveDataSource. Like the rest of
            /// this file they only return text, so any check that leads to showing
            /// DisableDriveWarning lives in the code that reads the property.
            /// </summary>
            public static string DisableDriveWarning
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ArchiveDriveDataSource.DisableDriveWarning"); }
            }

            /// <summary>
            /// DriveTypeLocal, DriveTypeNetwork and DriveTypeUnknown are three separate lookups.
            /// Mapping a drive kind onto one of them is the caller's job, so supporting another
            /// kind would need both a new property here and a matching resource entry.
            /// </summary>
            public static string DriveTypeLocal
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ArchiveDriveDataSource.DriveTypeLocal"); }
            }

            public static string DriveTypeNetwork
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ArchiveDriveDataSource.DriveTypeNetwork"); }
            }

            public static string DriveTypeUnknown
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ArchiveDriveDataSource.DriveTypeUnknown"); }
            }

            /// <summary>
            /// NetworkDriveChosenWarning is an entry of its own, apart from DriveTypeNetwork.
            /// Changing the label for network drives does not change this warning, and the reverse
            /// holds too.
            /// </summary>
            public static string NetworkDriveChosenWarning
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ArchiveDriveDataSource.NetworkDriveChosenWarning"); }
            }
        }

        /// <summary>
        /// Детектор камер в сети
        /// </summary>
        public static class CamDiscovery
        {
            public static class CamDiscoveryController
            {
                /// <summary>
                /// Keys in CamDiscoveryController have three levels,
                /// Configurator.CamDiscovery.CamDiscoveryController, because the class is nested
                /// two deep. The outer CamDiscovery class has no properties of its own and serves
                /// only as a naming level in these keys.
                /// </summary>
                public static string InterruptAutoAdjustText
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryController.InterruptAutoAdjustText"); }
                }

                /// <summary>
                /// InterruptAutoAdjustText and InterruptAutoAdjustCaption are looked up separately,
                /// so one can have a resource entry while the other does not. Nothing here keeps
                /// such pairs in step.
                /// </summary>
                public static string InterruptAutoAdjustCaption
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryController.InterruptAutoAdjustCaption"); }
                }
                
                /// <summary>
                /// Окно статуса автонастройки
                /// </summary>
                public static string AutoCamerasAdjustTitle
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryController.AutoCamerasAdjustTitle"); }
                }
                
                /// <summary>
                /// AutoCamerasAdjustSubTitle and AutoCamerasAdjustReport belong with the title
                /// above but are separate entries. A caller that needs all three makes three
                /// Translate calls.
                /// </summary>
                public static string AutoCamerasAdjustSubTitle
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryController.AutoCamerasAdjustSubTitle"); }
                }

                public static string AutoCamerasAdjustReport
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryController.AutoCamerasAdjustReport"); }
                }

                /// <summary>
                /// Each error here comes with an Info companion: AutoAdjustAuthError with
                /// AutoAdjustAuthErrorInfo, and AutoAdjustUnknownError with
                /// AutoAdjustUnknownErrorInfo. The caller picks the pair that matches the failure,
                /// since this class does no error classification.
                /// </summary>
                public static string AutoAdjustAuthError
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryController.AutoAdjustAuthError"); }
                }

                public static string AutoAdjustAuthErrorInfo
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryController.AutoAdjustAuthErrorInfo"); }
                }

                public static string AutoAdjustUnknownError
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryController.AutoAdjustUnknownError"); }
                }

                public static string AutoAdjustUnknownErrorInfo
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryController.AutoAdjustUnknownErrorInfo"); }
                }
            }

            public static class CamDiscoveryViewer
            {
                /// <summary>
                /// CamDiscoveryViewer keys use the prefix
                /// Configurator.CamDiscovery.CamDiscoveryViewer. UnknownBrandAndModel is just a
                /// returned string, and deciding when a device counts as unknown is left to the
                /// code that reads it.
                /// </summary>
                public static string UnknownBrandAndModel
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryViewer.UnknownBrandAndModel"); }
                }

                public static string DiscoveryProcessFinished
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryViewer.DiscoveryProcessFinished"); }
                }

                /// <summary>
                /// AnotherSubnetMessageBody and AnotherSubnetMessageTitle are two entries meant to
                /// be used together. Each read is a separate Translate call, so a caller building
                /// one message box reads both.
                /// </summary>
                public static string AnotherSubnetMessageBody
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryViewer.AnotherSubnetMessageBody"); }
                }

                public static string AnotherSubnetMessageTitle
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryViewer.AnotherSubnetMessageTitle"); }
                }

                /// <summary>
                /// OnvifRequestingProcess keeps the ONVIF capitalisation in both the property and
                /// the key. Lookup uses the literal text, so the key must stay exactly as written
                /// to keep matching its entry.
                /// </summary>
                public static string OnvifRequestingProcess
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.CamDiscoveryViewer.OnvifRequestingProcess"); }
                }
            }

            public static class DeviceExploringResult
            {
                /// <summary>
                /// Whatever placeholders the translated StreamSettingsFormat text holds are neither
                /// supplied nor checked here. A caller that passes it to a formatting call must
                /// give arguments that match the resource entry as translated.
                /// </summary>
                public static string StreamSettingsFormat
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.DeviceExploringResult.StreamSettingsFormat"); }
                }

                public static string FramesPerSecond
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.DeviceExploringResult.FramesPerSecond"); }
                }

                /// <summary>
                /// OneStreamFromCamera and TwoStreamsFromCamera are distinct entries. Choosing
                /// between them by stream count happens in the caller, because this getter has no
                /// parameter and cannot see the count.
                /// </summary>
                public static string OneStreamFromCamera
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.DeviceExploringResult.OneStreamFromCamera"); }
                }

                public static string TwoStreamsFromCamera
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.DeviceExploringResult.TwoStreamsFromCamera"); }
                }

                /// <summary>
                /// MainStreamDescription and AltStreamDescription are separate from the
                /// MainStreamVideoLabel and AltStreamVideoLabel entries under
                /// ChannelSettingsEditor. Changing one set leaves the other as it was.
                /// </summary>
                public static string MainStreamDescription
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.DeviceExploringResult.MainStreamDescription"); }
                }

                public static string AltStreamDescription
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.DeviceExploringResult.AltStreamDescription"); }
                }

                /// <summary>
                /// SeveralChannelsCreated and OneChannelCreated are selected by the caller. Plural
                /// handling is done by choosing a property, not by anything in this class.
                /// </summary>
                public static string SeveralChannelsCreated
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.DeviceExploringResult.SeveralChannelsCreated"); }
                }

                public static string OneChannelCreated
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.DeviceExploringResult.OneChannelCreated"); }
                }
            }

            /// <summary>
            /// Групповая настройка IP-камер
            /// </summary>
            public static class IpAdjusting
            {
                /// <summary>
                /// IpAdjusting pairs a Notify entry with a shorter one, as in
                /// NoDevicesToAdjustNotify with NoDevicesToAdjust and IpRangeIsSmallNotify with
                /// IpRangeIsSmall. Each half reads its own key, so the two can be translated or
                /// left out independently.
                /// </summary>
                public static string NoDevicesToAdjustNotify
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.NoDevicesToAdjustNotify"); }
                }

                public static string NoDevicesToAdjust
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.NoDevicesToAdjust"); }
                }

                public static string GroupIpAdjusting
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.GroupIpAdjusting"); }
                }

                /// <summary>
                /// Whether an IP range really is too small is not decided here. This getter only
                /// returns the text for that case, and the check belongs to the code that reads it.
                /// </summary>
                public static string IpRangeIsSmallNotify
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.IpRangeIsSmallNotify"); }
                }

                public static string IpRangeIsSmall
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.IpRangeIsSmall"); }
                }

                /// <summary>
                /// IpAdjusting has both UnknownError and GenericError as separate keys in the same
                /// class. A caller that swaps one for the other changes which resource entry the
                /// user sees.
                /// </summary>
                public static string UnknownError
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.UnknownError"); }
                }

                /// <summary>
                /// EmptySelection, WrongLoginOrPassword and the other messages below are plain
                /// lookups. Each returns the translation as a whole and takes no arguments, so any
                /// device name or address has to be added by the caller.
                /// </summary>
                public static string EmptySelection
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.EmptySelection"); }
                }

                public static string WrongLoginOrPassword
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.WrongLoginOrPassword"); }
                }

                public static string IpAddressChanged
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.IpAddressChanged"); }
                }

                /// <summary>
                /// DHCPChosen keeps its uppercase spelling in the key. Because lookup goes by this
                /// literal, changing its case or spelling would aim it at a different resource
                /// entry.
                /// </summary>
                public static string DHCPChosen
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.DHCPChosen"); }
                }

                public static string AuthDataInput
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.AuthDataInput"); }
                }

                /// <summary>
                /// IpAdjustingProcess and IpConfiguring are separate entries, even though both read
                /// like status text. Which one appears at which step is up to the caller.
                /// </summary>
                public static string IpAdjustingProcess
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.IpAdjustingProcess"); }
                }

                public static string IpConfiguring
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.IpConfiguring"); }
                }

                public static string GenericError
                {
                    get { return LocalizationManager.Instance.Translate("Configurator.CamDiscovery.IpAdjusting.GenericError"); }
                }
            }
        }

        /// <summary>
        /// Настройки камеры
        /// </summary>
        public static class CameraSettingsEditor
        {
            /// <summary>
            /// CameraSettingsEditor keys use the prefix Configurator.CameraSettingsEditor.
            /// ApplyButton and CancelButton here are separate from StreamVideoOptionOkBtn under
            /// ChannelSettingsEditor, so button captions can differ between the two editors.
            /// </summary>
            public static string ApplyButton
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.ApplyButton"); }
            }

            public static string CameraSettingsWarning
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.CameraSettingsWarning"); }
            }

            public static string CancelButton
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.CancelButton"); }
            }

            public static string CompressionSettings
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.CompressionSettings"); }
            }

            /// <summary>
            /// DoNotChange is one entry shared by whatever choices read it. A caller that needs
            /// different wording in different places would need a separate property and key.
            /// </summary>
            public static string DoNotChange
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.DoNotChange"); }
            }

            public static string FrameRate
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.FrameRate"); }
            }

            /// <summary>
            /// This FrameRateUnit reads Configurator.CameraSettingsEditor.FrameRateUnit, which is
            /// not the same key as ChannelSettingsEditor.FrameRateUnit. The two units can be
            /// translated differently even though the property names match.
            /// </summary>
            public static string FrameRateUnit
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.FrameRateUnit"); }
            }

            /// <summary>
            /// MaxCompressionLabel and MinCompressionLabel are the two end labels, read
            /// independently. Nothing here ties either label to a numeric compression value.
            /// </summary>
            public static string MaxCompressionLabel
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.MaxCompressionLabel"); }
            }

            public static string MinCompressionLabel
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.MinCompressionLabel"); }
            }

            public static string ResolutionSelect
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.ResolutionSelect"); }
            }

            public static string StreamFormatSelect
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.StreamFormatSelect"); }
            }

            public static string StreamTypeSelect
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.StreamTypeSelect"); }
            }

            public static string WindowTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.CameraSettingsEditor.WindowTitle"); }
            }
        }

        /// <summary>
        /// Настройки канала
        /// </summary>
        public static partial class ChannelSettingsEditor
        {
            /// <summary>
            /// ChannelSettingsEditor is partial, so more members can join it from other
            /// declarations under the same class name. Keys written there must still start with
            /// Configurator.ChannelSettingsEditor to follow the pattern used in this file.
            /// </summary>
            public static string BitRateUnit
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.BitRateUnit"); }
            }

            public static string CameraConnectionIsStopped
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraConnectionIsStopped"); }
            }

            /// <summary>
            /// Заголовок окошка помощи для камер
            /// </summary>
            public static string CameraHelpTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraHelpTitle"); }
            }

            /// <summary>
            /// CameraSettingsChangeFailed and CameraSettingsIsChanged are the two outcomes of a
            /// change, kept as separate entries. The caller chooses one based on the result it
            /// received.
            /// </summary>
            public static string CameraSettingsChangeFailed
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraSettingsChangeFailed"); }
            }

            public static string CameraSettingsIsChanged
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraSettingsIsChanged"); }
            }

            public static string ChannelIsNotConfiguredError
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ChannelIsNotConfiguredError"); }
            }

            public static string Error
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Error"); }
            }

            /// <summary>
            /// Опция распознавания лиц
            /// </summary>
            public static string FaceDetection
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.FaceDetection"); }
            }

            /// <summary>
            /// FrameRateUnit and BitRateUnit are unit texts looked up like any other entry. Any
            /// number shown next to them is combined by the caller, not here.
            /// </summary>
            public static string FrameRateUnit
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.FrameRateUnit"); }
            }

            public static string IOTestingTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.IOTestingTitle"); }
            }

            public static string IsNarrowBandwidth
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.IsNarrowBandwidth"); }
            }

            public static string IsVideoServer
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.IsVideoServer"); }
            }

            /// <summary>
            /// MaxHeightFrame, MaxWidthFrame, MinHeightFrame and MinWidthFrame are four independent
            /// keys. Together with the two size-dialog titles below, they are read one by one, with
            /// no grouping object returned.
            /// </summary>
            public static string MaxHeightFrame
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MaxHeightFrame"); }
            }

            public static string MaxWidthFrame
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MaxWidthFrame"); }
            }

            public static string MinHeightFrame
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MinHeightFrame"); }
            }

            public static string MinWidthFrame
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MinWidthFrame"); }
            }

            public static string MotionDetectorCheckTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MotionDetectorCheckTitle"); }
            }

            public static string MotionObjectsIndexator
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MotionObjectsIndexator"); }
            }

            public static string ObjectMaxSizeSelectDialogTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ObjectMaxSizeSelectDialogTitle"); }
            }

            public static string ObjectMinSizeSelectDialogTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ObjectMinSizeSelectDialogTitle"); }
            }

            public static string SettingsButtonHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.SettingsButtonHint"); }
            }

            public static string SettingsIsAppliedTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.SettingsIsAppliedTitle"); }
            }

            /// <summary>
            /// "Зона"
            /// </summary>
            public static string ZoneDefaultName
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ZoneDefaultName"); }
            }

            /// <summary>
            /// FilterFpsMjpegEnable and FilterFpsH264Enable further down are separate entries with
            /// parallel names. Editing one does not affect the other.
            /// </summary>
            public static string FilterFpsMjpegEnable
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.FilterFpsMjpegEnable"); }
            }

            /// <summary>
            /// "Использовать альтернативный декодер H.264"
            /// </summary>
            public static string UseAlternativeH264Decoder
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseAlternativeH264Decoder"); }
            }

            /// <summary>
            /// Several entries here have a Hint companion, such as UseAlternativeH264DecoderHint
            /// and UseDeviceArchiveSDHint. Each hint has its own key, so a missing hint entry does
            /// not affect its main label.
            /// </summary>
            public static string UseAlternativeH264DecoderHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseAlternativeH264DecoderHint"); }
            }

            /// <summary>
            /// UseDeviceArchive, UseDeviceArchiveDVR and UseDeviceArchiveDisableMcArchive are
            /// distinct keys. Which variant fits a given device is decided outside this class.
            /// </summary>
            public static string UseDeviceArchive
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseDeviceArchive"); }
            }

            public static string UseDeviceArchiveSDHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseDeviceArchiveSDHint"); }
            }

            /// <summary>
            /// FaceDetectionQuality has three level texts, Low, Middle and High, plus a Hint.
            /// Mapping a quality setting onto one of the three is done by the caller, so adding a
            /// level means adding a property and an entry.
            /// </summary>
            public static string FaceDetectionQuality
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.FaceDetectionQuality"); }
            }

            public static string FaceDetectionQualityLow
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.FaceDetectionQualityLow"); }
            }

            public static string FaceDetectionQualityMiddle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.FaceDetectionQualityMiddle"); }
            }

            public static string FaceDetectionQualityHigh
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.FaceDetectionQualityHigh"); }
            }

            public static string FaceDetectionQualityHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.FaceDetectionQualityHint"); }
            }

            /// <summary>
            /// IsVideoServerDVR is separate from IsVideoServer above. The DVR wording comes from
            /// its own resource entry, not from a suffix appended to the other text.
            /// </summary>
            public static string IsVideoServerDVR
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.IsVideoServerDVR"); }
            }

            public static string UseDeviceArchiveDVR
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseDeviceArchiveDVR"); }
            }

            public static string UseDeviceArchiveDVRHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseDeviceArchiveDVRHint"); }
            }

            public static string UseDeviceArchiveDisableMcArchive
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseDeviceArchiveDisableMcArchive"); }
            }
           
            /// <summary>
            /// UseHttpProxyServer and UseHttpProxyServerHint form a label-and-hint pair read with
            /// two Translate calls.
            /// </summary>
            public static string UseHttpProxyServer
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseHttpProxyServer"); }
            }

            public static string UseHttpProxyServerHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseHttpProxyServerHint"); }
            }

            /// <summary>
            /// RecordBySchedule, RecordBySheduleWndTitle and RecordBySheduleTitle are three
            /// separate keys, each spelled exactly as in its literal. Lookup goes by that text, so
            /// each key has to match its resource entry character for character.
            /// </summary>
            public static string RecordBySchedule
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.RecordBySchedule"); }
            }

            public static string RecordBySheduleWndTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.RecordBySheduleWndTitle"); }
            }

            public static string RecordBySheduleTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.RecordBySheduleTitle"); }
            }

            public static string AnalyseOptimizedSpeed
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.AnalyseOptimizedSpeed"); }
            }

            /// <summary>
            /// The frequency options come in three pairs, Optimal, Standart and Custom, each with a
            /// Caption and a Hint. Those are six separate lookups, and selecting the pair for the
            /// current option is left to the caller.
            /// </summary>
            public static string DetectingOptimalFrequencyCaption
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DetectingOptimalFrequencyCaption"); }
            }

            public static string DetectingOptimalFrequencyHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DetectingOptimalFrequencyHint"); }
            }

            public static string DetectingStandartFrequencyCaption
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DetectingStandartFrequencyCaption"); }
            }

            public static string DetectingStandartFrequencyHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DetectingStandartFrequencyHint"); }
            }

            public static string DetectingCustomFrequencyCaption
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DetectingCustomFrequencyCaption"); }
            }

            public static string DetectingCustomFrequencyHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DetectingCustomFrequencyHint"); }
            }

            /// <summary>
            /// The TooltipWarning entries cover IP, brand, model, dual-stream and test-button
            /// texts. Each is a single lookup with no arguments, so any value the warning mentions
            /// has to be inserted by the caller.
            /// </summary>
            public static string TooltipWarningIp
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningIp"); }
            }

            public static string TooltipWarningBrandName
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningBrandName"); }
            }

            public static string TooltipWarningModelName
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningModelName"); }
            }

            public static string TooltipWarningDualstream
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningDualstream"); }
            }

            public static string TooltipWarningTestDualstream
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningTestDualstream"); }
            }

            public static string TooltipWarningTestBtn
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningTestBtn"); }
            }

            /// <summary>
            /// TooltipWarningDontShowAgaintCB and TooltipWarningDontShowAgaintTextDlg are two
            /// entries with the same stem and keys spelled as written. Remembering whether the user
            /// chose not to see a warning again is not handled here.
            /// </summary>
            public static string TooltipWarningDontShowAgaintCB
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningDontShowAgaintCB"); }
            }

            public static string TooltipWarningDontShowAgaintTextDlg
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningDontShowAgaintTextDlg"); }
            }

            public static string TooltipWarningCheckFormat
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningCheckFormat"); }
            }

            public static string TooltipWarningTestFramesBtn
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningTestFramesBtn"); }
            }

            public static string TooltipWarningTestCancelFramesBtn
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningTestCancelFramesBtn"); }
            }

            /// <summary>
            /// ModuleSettingsObligatory sits among the tooltip entries but has its own key, the
            /// same as every other member here.
            /// </summary>
            public static string ModuleSettingsObligatory
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ModuleSettingsObligatory"); }
            }

            public static string TooltipWarningOpenInBrowserLink
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningOpenInBrowserLink"); }
            }

            public static string TooltipWarningCancelBtnWarningDlg
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningCancelBtnWarningDlg"); }
            }

            public static string VideoStreamAddionalOptions
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.VideoStreamAddionalOptions"); }
            }

            /// <summary>
            /// MainStreamVideoLabel and AltStreamVideoLabel name the two streams in the
            /// additional-options text, and StreamVideoOptionOkBtn gives its confirm caption. Each
            /// is read separately.
            /// </summary>
            public static string MainStreamVideoLabel
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MainStreamVideoLabel"); }
            }

            public static string AltStreamVideoLabel
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.AltStreamVideoLabel"); }
            }

            public static string StreamVideoOptionOkBtn
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.StreamVideoOptionOkBtn"); }
            }

            /// <summary>
            /// IsOnlyRegistratorChannel has both a Hint and a Confirmation entry. Three calls are
            /// needed when a caller shows the label, its hint and a confirmation prompt.
            /// </summary>
            public static string IsOnlyRegistratorChannel
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.IsOnlyRegistratorChannel"); }
            }

            public static string IsOnlyRegistratorChannelHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.IsOnlyRegistratorChannelHint"); }
            }

            public static string IsOnlyRegistratorChannelConfirmation
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.IsOnlyRegistratorChannelConfirmation"); }
            }

            /// <summary>
            /// TooltipWarningWrongMain and TooltipWarningWrongAlt parallel the main and alternate
            /// stream labels. The caller chooses which stream's warning to show.
            /// </summary>
            public static string TooltipWarningWrongMain
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningWrongMain"); }
            }

            public static string TooltipWarningWrongAlt
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningWrongAlt"); }
            }

            public static string SoundTransmitTest
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.SoundTransmitTest"); }
            }

            public static string Talk
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Talk"); }
            }

            /// <summary>
            /// TooltipWarningWrongResolution and TooltipWarningWrongResolutionOk are the message
            /// and its confirm text, kept under separate keys.
            /// </summary>
            public static string TooltipWarningWrongResolution
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningWrongResolution"); }
            }

            public static string TooltipWarningWrongResolutionOk
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.TooltipWarningWrongResolutionOk"); }
            }

            public static string CameraPositions
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.CameraPositions"); }
            }

            public static string SoundCodecDetecting
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.SoundCodecDetecting"); }
            }

            public static string AnalyseUseOnlyIFrames
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.AnalyseUseOnlyIFrames"); }
            }

            /// <summary>
            /// WasherAdjust, Washer and WasherParametersAdjust are three independent entries. No
            /// relation among them is enforced by this class.
            /// </summary>
            public static string WasherAdjust
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.WasherAdjust"); }
            }

            public static string Washer
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Washer"); }
            }

            public static string WasherParametersAdjust
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.WasherParametersAdjust"); }
            }

            public static string IOTestingSubTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.IOTestingSubTitle"); }
            }

            public static string ProfileLabel
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ProfileLabel"); }
            }

            public static string DeviceArchiveSynchronization
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DeviceArchiveSynchronization"); }
            }

            /// <summary>
            /// ArchiveMaxDeepnessInDays, ArchiveMinDeepnessTime and ArchiveMaxDeepnessTime are
            /// labels only. The Days and Hours unit entries below are separate lookups, so a caller
            /// pairs a number with the right unit.
            /// </summary>
            public static string ArchiveMaxDeepnessInDays
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ArchiveMaxDeepnessInDays"); }
            }

            public static string Days
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Days"); }
            }

            public static string Hours
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.Hours"); }
            }

            public static string ArchiveMinDeepnessTime
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ArchiveMinDeepnessTime"); }
            }

            public static string ArchiveMaxDeepnessTime
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.ArchiveMaxDeepnessTime"); }
            }

            /// <summary>
            /// MulticastMainAddress and MulticastDescription are separate entries. Any address
            /// shown with them is supplied by the caller.
            /// </summary>
            public static string MulticastMainAddress
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MulticastMainAddress"); }
            }
            
            /// <summary>
            /// SDArchiveConcurrentAccessWarning, UseSDArchiveTitle and DeviceSynchromizationTooltip
            /// each read their own key. Whether the warning is shown depends entirely on code
            /// outside this class.
            /// </summary>
            public static string SDArchiveConcurrentAccessWarning
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.SDArchiveConcurrentAccessWarning"); }
            }

            public static string UseSDArchiveTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.UseSDArchiveTitle"); }
            }

            public static string DeviceSynchromizationTooltip
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.DeviceSynchromizationTooltip"); }
            }

            public static string MulticastDescription
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MulticastDescription"); }
            }

            public static string IsIpv6Enabled
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.IsIpv6Enabled"); }
            }

            public static string FilterFpsH264Enable
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.FilterFpsH264Enable"); }
            }

            /// <summary>
            /// LimitArchiveRecordRateTolltipCaption and LimitArchiveRecordRateTolltipText are a
            /// caption-and-text pair, and their keys must stay spelled exactly as the resource
            /// entries.
            /// </summary>
            public static string LimitArchiveRecordRateTolltipCaption
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.LimitArchiveRecordRateTolltipCaption"); }
            }

            public static string LimitArchiveRecordRateTolltipText
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.LimitArchiveRecordRateTolltipText"); }
            }

            public static string MotionStartEndEventEnabled
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.MotionStartEndEventEnabled"); }
            }

            /// <summary>
            /// AllowChangeArchiveStream and AllowChangeArchiveStreamTooltip end this part of
            /// ChannelSettingsEditor. A new member added after them follows the same form: a getter
            /// returning Translate with Configurator.ChannelSettingsEditor plus its name as the
            /// key.
            /// </summary>
            public static string AllowChangeArchiveStream
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.AllowChangeArchiveStream"); }
            }

            public static string AllowChangeArchiveStreamTooltip
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ChannelSettingsEditor.AllowChangeArchiveStreamTooltip"); }
            }

        }
    }
}
