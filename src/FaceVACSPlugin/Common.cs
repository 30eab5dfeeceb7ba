/*
 * Keeps face-view settings readable from streams saved with older layouts, and loads one shared
 * placeholder image. FaceVisualizerParams moves an old Mode value into _viewMode after
 * deserialization, and GUICommon decodes its picture once, in its static constructor.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Gardalor.GUI;
using System.Windows.Media.Imaging;
using FaceVACSPlugin.Database;


namespace FaceVACSPlugin
{
    /// <summary>
    /// Для обратной совместимости. К сожалению, эта структура сохраняется в параметрах окна визуализации, поэтому её изменения приводят к невозможности десериализации.
    /// </summary>
    [Serializable]
    internal class FaceVisualizerParams
    {
        [Obsolete]
        [OptionalField]
        public ParameterWithChangeHandler<FaceClientViewModes> Mode;

        [Obsolete]
        [OptionalField]
        public ParameterWithChangeHandler<bool> ShowBarrier;

        /// <summary>
        /// OptionalField lets older streams without this field deserialize; in them it stays at its
        /// default until OnDeserializedMethod fills it.
        /// </summary>
        [OptionalField]
        private FaceClientViewModes _viewMode;

        public FaceClientViewModes ViewMode
        {
            get { return _viewMode; }
            set { _viewMode = value; }
        }

        public static FaceVisualizerParams Create()
        {
            return new FaceVisualizerParams();
        }

        private FaceVisualizerParams()
        {
        }

        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            //Поскольку ShowBarrier относится только к свалке
            ShowBarrier = null;

            // Older streams carry the mode wrapped in Mode; its value is copied once and Mode
            // cleared, so afterwards only _viewMode holds it.
            if (Mode != null)
            {
                _viewMode = Mode.GetValue();
                Mode = null;
            }
        }
    }

    public static class GUICommon
    {
        public static DB24BitImageCompressed NoPhotoImage;
        public const int PortraitSize = 128;

        static GUICommon()
        {
            // The resource is converted to 24-bit BGR before compressing; if loading fails here,
            // the type initializer throws and every later use of GUICommon fails too.
            NoPhotoImage = DB24BitImageCompressed.GetCompressedImage(
                BitmapFrame.Create(new System.Windows.Media.Imaging.FormatConvertedBitmap(new BitmapImage(
                        new Uri(@"pack://application:,,,/FaceVACSPlugin;component/GUI/Images/nophoto.png")),
                    System.Windows.Media.PixelFormats.Bgr24, null, 0d)));
        }
    }
}
