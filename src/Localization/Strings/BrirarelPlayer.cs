/*
 * Exposes the player's interface text as read-only static properties grouped into nested static
 * classes, one group per form or control. Each getter passes one fixed key to
 * LocalizationManager.Instance.Translate and returns the result as it is, with no field or cache,
 * so every read is a fresh call on the shared instance. A key is the dotted path of outer class,
 * nested class and property, so FragmentsBar.NoFramesTooltip asks for
 * "BrirarelPlayer.FragmentsBar.NoFramesTooltip". The key is a string literal and is not taken from
 * the member name, so renaming a property leaves its lookup unchanged, while editing the literal
 * changes which entry Translate is asked for.
 */
namespace Localization.Strings
{
    /// <summary>
    /// BrirarelPlayer has no members of its own, so every key in this file has three parts, with a
    /// nested class name in the middle.
    /// </summary>
    public static class BrirarelPlayer
    {
        /// <summary>
        /// Holds two tooltips, one for when frames exist and one for when there are none; this
        /// class has no logic, so choosing between them happens where they are read.
        /// </summary>
        public static class FragmentsBar
        {
            /// <summary>
            /// Like every getter in this file, it builds nothing and stores nothing: the result is
            /// whatever Translate returns for the literal at the moment of the read.
            /// </summary>
            public static string FramesExistsTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.FragmentsBar.FramesExistsTooltip"); }
            }

            public static string NoFramesTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.FragmentsBar.NoFramesTooltip"); }
            }
        }

        /// <summary>
        /// The nested class name GotoDTForm goes into the keys exactly as written, so both of this
        /// form's texts sit under the "BrirarelPlayer.GotoDTForm." prefix.
        /// </summary>
        public static class GotoDTForm
        {
            public static string Title
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.GotoDTForm.Title"); }
            }

            public static string Go
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.GotoDTForm.Go"); }
            }
        }

        /// <summary>
        /// Main is the largest group, covering menu captions, error texts, draw and rotate mode
        /// names and the password prompts, and all of its keys begin with "BrirarelPlayer.Main.".
        /// </summary>
        public static class Main
        {
            public static string FileMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.FileMenu"); }
            }

            public static string OpenMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.OpenMenu"); }
            }

            public static string CloseMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.CloseMenu"); }
            }

            public static string SaveFrameMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.SaveFrameMenu"); }
            }

            public static string ExitMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.ExitMenu"); }
            }

            public static string ViewMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.ViewMenu"); }
            }

            public static string PlayMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.PlayMenu"); }
            }

            public static string ForwardMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.ForwardMenu"); }
            }

            public static string BackwardMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.BackwardMenu"); }
            }

            public static string StopMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.StopMenu"); }
            }

            public static string FullscreenMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.FullscreenMenu"); }
            }

            public static string GoTimeMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.GoTimeMenu"); }
            }

            public static string SpeedMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.SpeedMenu"); }
            }

            /// <summary>
            /// LowSpeedMenu, NormalSpeedMenu and HighSpeedMenu are separate lookups with no shared
            /// state, so adding another speed needs its own property and its own key literal.
            /// </summary>
            public static string LowSpeedMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.LowSpeedMenu"); }
            }

            public static string NormalSpeedMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.NormalSpeedMenu"); }
            }

            public static string HighSpeedMenu
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.HighSpeedMenu"); }
            }

            public static string DrawMode
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.DrawMode"); }
            }

            public static string DrawModeAuto
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.DrawModeAuto"); }
            }

            /// <summary>
            /// The key spells DrawModeStreth exactly as the property does; only the literal reaches
            /// Translate, so editing it changes the key looked up, while renaming only the property
            /// does not.
            /// </summary>
            public static string DrawModeStreth
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.DrawModeStreth"); }
            }

            public static string DrawModeUniform
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.DrawModeUniform"); }
            }

            /// <summary>
            /// ProgrammName is looked up under its own key, separate from the ProgramName entries
            /// of BrirarelStatusInfo.MainWindow and McMonitorClient.MainWindow, so each one is
            /// translated independently.
            /// </summary>
            public static string ProgrammName
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.ProgrammName"); }
            }

            public static string SpeedTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.SpeedTooltip"); }
            }

            /// <summary>
            /// Captions and message texts are independent lookups, so showing a caption with its
            /// text takes two reads and two Translate calls.
            /// </summary>
            public static string FileOpenErrorCaption
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.FileOpenErrorCaption"); }
            }

            public static string FileOpenErrorText
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.FileOpenErrorText"); }
            }

            public static string FileCorruptedErrorText
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.FileCorruptedErrorText"); }
            }

            public static string RotateMode
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.RotateMode"); }
            }

            /// <summary>
            /// The rotate entries are declared in the order 0, 90, 270, 180; this order has no
            /// effect, because each value is fetched by its own key.
            /// </summary>
            public static string RotateMode0
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.RotateMode0"); }
            }

            public static string RotateMode90
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.RotateMode90"); }
            }

            public static string RotateMode270
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.RotateMode270"); }
            }

            public static string RotateMode180
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.RotateMode180"); }
            }

            public static string AdvancedMenuItem
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.AdvancedMenuItem"); }
            }

            public static string UseAlternativeDecoder
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.UseAlternativeDecoder"); }
            }

            /// <summary>
            /// Declaration order never matters in this class: no member refers to another, and each
            /// getter is one self-contained call.
            /// </summary>
            public static string ExportToAvi
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.ExportToAvi"); }
            }

            public static string SelectFile
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.SelectFile"); }
            }

            public static string DeleteMcmFile
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.DeleteMcmFile"); }
            }

            public static string AddMcmFile
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.AddMcmFile"); }
            }

            /// <summary>
            /// The text comes back exactly as Translate gives it; nothing is inserted into it here,
            /// so any detail such as a channel name has to be added by the caller.
            /// </summary>
            public static string DuplicateChannelFound
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.DuplicateChannelFound"); }
            }

            public static string McmPlayerExit
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.McmPlayerExit"); }
            }

            public static string WatermarkCorruptedErrorText
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.WatermarkCorruptedErrorText"); }
            }

            public static string WatermarkCorruptedErrorCaption
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.WatermarkCorruptedErrorCaption"); }
            }

            /// <summary>
            /// The three password texts are plain lookups; this class does no formatting or
            /// substitution and keeps no state between them.
            /// </summary>
            public static string PasswordDialogTitle
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.PasswordDialogTitle"); }
            }

            public static string EnterPassword
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.EnterPassword"); }
            }

            public static string WrongPassword
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.Main.WrongPassword"); }
            }
        }

        /// <summary>
        /// Tooltips for the playback buttons are keyed under "BrirarelPlayer.PlayControl.", and
        /// each is a single Translate call.
        /// </summary>
        public static class PlayControl
        {
            public static string PlayBackTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.PlayControl.PlayBackTooltip"); }
            }

            public static string PlayForwardTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.PlayControl.PlayForwardTooltip"); }
            }

            public static string StopTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.PlayControl.StopTooltip"); }
            }

            public static string PrevFrameTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.PlayControl.PrevFrameTooltip"); }
            }

            public static string NextFrameTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.PlayControl.NextFrameTooltip"); }
            }
        }

        /// <summary>
        /// VolumeControl has one entry, yet it still sits in its own nested class, so its key keeps
        /// the three-part form.
        /// </summary>
        public static class VolumeControl
        {
            public static string VolumeBarTooltip
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.VolumeControl.VolumeBarTooltip"); }
            }
        }

        /// <summary>
        /// The nested name SignatureVerifier becomes the middle part of every key here, which gives
        /// keys such as "BrirarelPlayer.SignatureVerifier.ViewCertificate".
        /// </summary>
        public static class SignatureVerifier
        {
            /// <summary>
            /// The key is as long as the property name, because the key literal and the property
            /// name match character for character throughout this class.
            /// </summary>
            public static string SelectingSignatureFileAsDataFileIsNotAllowed
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.SignatureVerifier.SelectingSignatureFileAsDataFileIsNotAllowed"); }
            }

            public static string SignatureFileSelectionDialogTitle
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.SignatureVerifier.SignatureFileSelectionDialogTitle"); }
            }

            public static string SignatureFileTypeName
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.SignatureVerifier.SignatureFileTypeName"); }
            }

            public static string DataFileSelectionDialogTitle
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.SignatureVerifier.DataFileSelectionDialogTitle"); }
            }

            public static string ViewCertificate
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.SignatureVerifier.ViewCertificate"); }
            }

            public static string SignatureVerifierTitle
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.SignatureVerifier.SignatureVerifierTitle"); }
            }

            public static string DigitalSignatureFileTitle
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.SignatureVerifier.DigitalSignatureFileTitle"); }
            }

            public static string DataFileTitle
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.SignatureVerifier.DataFileTitle"); }
            }

            public static string WhoSignedTitle
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.SignatureVerifier.WhoSignedTitle"); }
            }

            public static string DateTimeOfSignature
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.SignatureVerifier.DateTimeOfSignature"); }
            }

            public static string CertificateTitle
            {
                get { return LocalizationManager.Instance.Translate(@"BrirarelPlayer.SignatureVerifier.CertificateTitle"); }
            }
        }
    }
}
