using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows;
using FishEye;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // Issue 35: 020's fisheye circle selector, placed in the plug-in's settings editor (FishEyeSettingsEditor) over
    // the editor's view model, whose circle becomes the settings the analyst client hands back. WPF does not run
    // under Mono: the editor is read from its compiled markup, the circle is followed through the view model.
    public class Client9Tests
    {
        private static string EditorMarkup()
        {
            var assembly = typeof(PluginFactory).Assembly;
            using (var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"))
            using (var reader = new ResourceReader(stream))
                foreach (DictionaryEntry entry in reader)
                    if ((string)entry.Key == "020_fisheye/src/fisheye/client/gui/fisheyesettingseditor.baml")
                        using (var baml = new MemoryStream())
                        {
                            ((Stream)entry.Value).CopyTo(baml);
                            return Encoding.UTF8.GetString(baml.ToArray());
                        }
            return null;
        }

        private static void AssertRect(double left, double top, double side, Rect rect)
        {
            Assert.Equal(left, rect.Left, 6);
            Assert.Equal(top, rect.Top, 6);
            Assert.Equal(side, rect.Width, 6);
            Assert.Equal(side, rect.Height, 6);
        }

        [Fact]
        public void SettingsEditorPlacesTheCircleSelectorAndTheCircleItMovesBecomesTheSettings()
        {
            var markup = EditorMarkup();
            Assert.NotNull(markup);
            Assert.Contains("FisheyeCircleSelector", markup);
            Assert.Contains("BorderRect", markup);
            Assert.Contains("OverlayCanvas", markup);

            // The selector starts on the circle of the settings (centre 0.5, 0.5, radius 0.45 of the 400 px canvas).
            var vm = new FishEyeSettingsViewModel(FishEyeSettings.DefaultSettings());
            AssertRect(20, 20, 360, vm.BorderRect);

            // Dragged to a square of 200 px whose corner is at (100, 40): centre (0.5, 0.35), radius 0.25.
            vm.BorderRect = new Rect(100, 40, 200, 200);
            vm.PositionWallRadioButton = true;
            var settings = vm.CreateSettings();
            Assert.Equal(0.5, settings.ViewCenter.X, 6);
            Assert.Equal(0.35, settings.ViewCenter.Y, 6);
            Assert.Equal(0.25, settings.FishEyeRadius, 6);
            Assert.Equal(FishEyeCameraPosition.Wall, settings.CameraPosition);

            // The default command puts the circle back; a rectangle that is not square is refused.
            vm.SetCircleToDefaultCommand.Execute(null);
            AssertRect(20, 20, 360, vm.BorderRect);
            vm.BorderRect = new Rect(0, 0, 200, 100);
            Assert.Throws<ArgumentOutOfRangeException>(() => vm.CreateSettings());
        }
    }
}
