/*
 * Gathers the connection-log texts for the camera-connection dialog as read-only static properties
 * that pass a literal key through a private helper to the shared translator. Each key is
 * "Configurator.LiveLogVisualizer." plus the property name, and the lookup runs again on every
 * read, so callers always get whatever the translator returns at that moment.
 */
namespace Localization.Strings
{
  public static partial class Configurator
  {
    public static class LiveLogVisualizer
    {
      /// <summary>
      /// Lets each property make one short call: it forwards the key unchanged and returns the
      /// translator's result as is, so the result for an unknown key is decided by
      /// LocalizationManager, not here.
      /// </summary>
      private static string Translate(string value)
      {
        return LocalizationManager.Instance.Translate(value);
      }

      public static string CameraConnectionLogDialogTitle => Translate("Configurator.LiveLogVisualizer.CameraConnectionLogDialogTitle");

      /// <summary>
      /// The connection-state texts from Disconnecting through ConnectionAttempt use one key each;
      /// adding a state needs both a new property and a translation entry under the same dotted
      /// key.
      /// </summary>
      public static string Disconnecting => Translate("Configurator.LiveLogVisualizer.Disconnecting");
      public static string ConnectionLost => Translate("Configurator.LiveLogVisualizer.ConnectionLost");
      public static string ReceivingError => Translate("Configurator.LiveLogVisualizer.ReceivingError");
      public static string ConnectionAborted => Translate("Configurator.LiveLogVisualizer.ConnectionAborted");
      public static string Connected => Translate("Configurator.LiveLogVisualizer.Connected");
      public static string NextConnectionAttempt => Translate("Configurator.LiveLogVisualizer.NextConnectionAttempt");
      public static string ConnectionError => Translate("Configurator.LiveLogVisualizer.ConnectionError");
      public static string UnauthorizedError => Translate("Configurator.LiveLogVisualizer.UnauthorizedError");
      public static string ConnectionAttempt => Translate("Configurator.LiveLogVisualizer.ConnectionAttempt");
      /// <summary>
      /// Stream names continue further down with SecondAlternativeStream and
      /// ThirdAlternativeStream; all four follow the same key pattern even though they are not
      /// declared together.
      /// </summary>
      public static string MainStream => Translate("Configurator.LiveLogVisualizer.MainStream");
      public static string AlternativeStream => Translate("Configurator.LiveLogVisualizer.AlternativeStream");

      /// <summary>
      /// The five type labels (video, sound, motion detection, output sound, IO) are looked up
      /// independently, so renaming one property leaves the others' keys untouched.
      /// </summary>
      public static string VideoType => Translate("Configurator.LiveLogVisualizer.VideoType");
      public static string SoundType => Translate("Configurator.LiveLogVisualizer.SoundType");
      public static string MotionDetectionType => Translate("Configurator.LiveLogVisualizer.MotionDetectionType");
      public static string OutputSoundType => Translate("Configurator.LiveLogVisualizer.OutputSoundType");
      public static string IOType => Translate("Configurator.LiveLogVisualizer.IOType");
      public static string PacketLost => Translate("Configurator.LiveLogVisualizer.PacketLost");
      /// <summary>
      /// Declaration order has no effect on lookups; each property resolves only its own literal
      /// key.
      /// </summary>
      public static string ViaHttpsPort => Translate("Configurator.LiveLogVisualizer.ViaHttpsPort");
      public static string SecondAlternativeStream => Translate("Configurator.LiveLogVisualizer.SecondAlternativeStream");
      public static string ThirdAlternativeStream => Translate("Configurator.LiveLogVisualizer.ThirdAlternativeStream");
    }
  }
}
