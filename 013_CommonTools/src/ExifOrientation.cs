using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

/// <summary>
/// Вспомогательный класс для поворота изображения согласно EXIF-тегу ориентации
/// </summary>
public static class ExifOrientation
{
    /// <summary>
    /// Идентификатор EXIF-тега ориентации
    /// </summary>
    private const int OrientationPropertyId = 0x0112;

    /// <summary>
    /// Поворачивает и отражает изображение согласно EXIF-тегу ориентации
    /// </summary>
    /// <param name="image">Картинка с которой будут взяты параметры для исправления поворота</param>
    public static void ApplyExifRotation(System.Drawing.Image image)
    {
        if(!image.PropertyIdList.Contains(OrientationPropertyId))
            return; // Нет признака поворота, можно не регулировать

        // Reads the value as little-endian ushort; the tag values run from 1 to 8, and 1 or any
        // unknown value means no change.
        int orientation = BitConverter.ToUInt16(image.GetPropertyItem(OrientationPropertyId).Value, 0);
        RotateFlipType flipType = RotateFlipType.RotateNoneFlipNone;
        switch(orientation)   // значения задаются камерой в EXIF-теге ориентации
        {
            case 3:
            case 4:
                flipType = RotateFlipType.Rotate180FlipNone;
                break;
            case 5:
            case 6:
                flipType = RotateFlipType.Rotate90FlipNone;
                break;
            case 7:
            case 8:
                flipType = RotateFlipType.Rotate270FlipNone;
                break;
        }
        switch(orientation)
        {
            case 2:
            case 4:
            case 5:
            case 7:
                // Values 2, 4, 5 and 7 are mirrored, so a horizontal flip is added on top of the
                // rotation chosen above.
                flipType |= RotateFlipType.RotateNoneFlipX; // left-right mirror effect
                break;
        }

        // RotateFlip changes the image in place; it is skipped when no change is needed.
        if(flipType != RotateFlipType.RotateNoneFlipNone)
            image.RotateFlip(flipType);
    }
}
