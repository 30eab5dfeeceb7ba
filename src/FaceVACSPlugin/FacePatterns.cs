/*
 * Serializable containers for one subject's collected faces. Each PhotoFacePattern holds a
 * compressed face photo, its source frame and eye data, and FacePatterns lists them with the index
 * of the portrait.
 */
using System;
using System.Collections.Generic;
using FaceVACSPlugin.Database;
using System.Windows;
namespace FaceVACSPlugin
{
    [Serializable]
    public class FacePatterns
    {
        public int PortraitIndex = 0;
        /// <summary>
        /// Окончательный массив полученных изображений лиц и фреймов для одного субъекта.
        /// </summary>
        public List<PhotoFacePattern> Array = new List<PhotoFacePattern>();

        /// <summary>
        /// Сжатое, до формата bgr24, изображение портрета этого субъекта.
        /// </summary>
        /// <returns></returns>
        public DB24BitImageCompressed GetPortrait()
        {
            // Throws ArgumentOutOfRangeException when the list is empty or PortraitIndex lies
            // outside it.
            return Array[PortraitIndex].CompressedPhoto;
        }
    }

    [Serializable]
    public class PhotoFacePattern
    {
        public DB24BitImageCompressed CompressedPhoto;
        public DB24BitImageCompressed CompressedFrame;
        public EyesInfo EyesInfo;

        public PhotoFacePattern(DB24BitImageCompressed photo, DB24BitImageCompressed frame, EyesInfo eyesInfo)
        {
            CompressedPhoto = photo;
            CompressedFrame = frame;
            this.EyesInfo = eyesInfo;
        }

        /// <summary>
        /// Data saved without a photo falls back to the frame after deserialization, so callers can
        /// read CompressedPhoto either way.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            if (CompressedPhoto == null)
                CompressedPhoto = CompressedFrame;
        }
    }
}
