using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PlateRecognition.Common.CountryParsing
{
    /// <summary>
    /// Plate template stored with its image as PNG bytes, so it stays serializable without
    /// System.Drawing types.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class Stencil
    {
        private readonly string _countryId;
        private readonly string _id;
        private readonly byte[] _imageBytes;

        /// <summary>
        /// Идентификатор страны, к которой относится данный шаблон.<br/>
        /// Кодовое обозначение страны, например:<br/>
        /// Венгрия - hu, Казахстан - kz
        /// </summary>
        public string CountryId => _countryId;

        public string Id => _id;

        /// <summary>
        /// Массив байт изображения.
        /// </summary>
        public byte[] ImageBytes => _imageBytes;
        public int TemplateNumber { get; set; }

        public Stencil(string id, string countryId, System.Drawing.Image image)
        {
            _id = id;
            _countryId = countryId;

            // The image is re-encoded as PNG whatever its source format; a null image throws here.
            var memoryStream = new MemoryStream();
            image.Save(memoryStream, ImageFormat.Png);
            _imageBytes = memoryStream.ToArray();
        }
    }
}
