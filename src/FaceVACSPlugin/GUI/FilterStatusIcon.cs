/*
 * Shows a 16 by 16 image for an on/off filter state. Setting IsActive loads statusActive.png or
 * statusDisabled.png from the plugin's GUI/Images resources and sets a tooltip of the localized
 * filter label followed by on or off. The constructor sets IsActive to false, so a new icon shows
 * the disabled image.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FaceVACSPlugin.GUI
{
    public class FilterStatusIcon : System.Windows.Controls.Image
    {
        public FilterStatusIcon()
        {
            this.Stretch = Stretch.Fill;
            IsActive = false;
            this.Width = 16;
            this.Height = 16;
		}

        bool isActive;
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                // Each assignment builds a new BitmapImage and tooltip, even when the value is
                // unchanged.
                isActive = value;
                this.Source =
					new BitmapImage(new Uri(
						"pack://application:,,,/FaceVACSPlugin;component/GUI/" +
						"Images/" + String.Format("{0}.png", isActive ? "statusActive" : "statusDisabled")));
                this.ToolTip = Localization.Strings.FaceRecognitionPlugin.Filter +
                    (isActive ? Localization.Strings.FaceRecognitionPlugin.On : Localization.Strings.FaceRecognitionPlugin.Off);

            }
        }
	}
}
