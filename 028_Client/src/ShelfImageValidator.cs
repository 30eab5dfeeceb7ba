using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using GUISDK;
using Localization;
using Strings = Localization.Strings;
using ShelfFullness.Common;

/// <summary>
/// Класс для валидации полигонов для рассчета заполненности полочек.
/// </summary>
class ShelfImageValidator
{
    /// <summary>
    /// The scaled-contour list is matched to this list by position, so both must hold the same
    /// zones in the same order.
    /// </summary>
    private readonly IList<ShelfZone> _shelvesList;
    private readonly List<Point[]> _allScaledContours;
    private readonly ZoneGeometryChecker _shelfPolygonValidatorPart;
    /// <summary>
    /// Tolerance for comparing normalized coordinates in AreContoursTheSame; differences up to this
    /// are treated as equal.
    /// </summary>
    private const double Epsilon = 0.0001;
    public ShelfImageValidator(IList<ShelfZone> shelves, List<Point[]> scaledContours)
    {
        _shelvesList = shelves;
        _allScaledContours = scaledContours;
        _shelfPolygonValidatorPart = new ZoneGeometryChecker();
    }

    /// <summary>
    /// Returns true only when every zone passes; otherwise errorMessage holds one line per failed
    /// check kind, joined by new lines.
    /// </summary>
    public bool TryValidate(out string errorMessage)
    {
        errorMessage = string.Empty;
        foreach (string errorText in GetValidationErrors())
        {
            if (string.IsNullOrEmpty(errorMessage))
            {
                errorMessage += errorText;
            }
            else
            {
                errorMessage += $"{Environment.NewLine}{errorText}";
            }
        }

        return string.IsNullOrEmpty(errorMessage);
    }

    /// <summary>
    /// Метод, использующий в себе методы проверки корректности полигонов, возвращающий перечисление из строк-сообщений об ошибках.
    /// </summary>
    private IEnumerable<string> GetValidationErrors()
    {
        // One builder per check kind, so each kind becomes one message listing all zones that
        // failed it.
        var emptyShelfNotLoadedErrors = new StringBuilder();
        var unaccessibleShelfImageStrinBuilder = new StringBuilder();
        var sideRatioErrorsStringBuilder = new StringBuilder();
        var shelfImageNotActualStringBuilder = new StringBuilder();
        // Checks are chained: a zone that fails one check is not tested by the later ones, so it
        // appears in at most one message.
        foreach (ShelfZone shelf in _shelvesList)
        {
            string errorMessage = CheckIfImageSet(shelf);
            AddShelfInStringBuilder(emptyShelfNotLoadedErrors, errorMessage);
            if (string.IsNullOrEmpty(errorMessage))
            {
                string errorMessage2 = CheckIfImageTooSmall(shelf);
                AddShelfInStringBuilder(unaccessibleShelfImageStrinBuilder, errorMessage2);
                if (string.IsNullOrEmpty(errorMessage2))
                {
                    string errorMessage3 = CheckIfSideRatioFits(shelf);
                    AddShelfInStringBuilder(sideRatioErrorsStringBuilder, errorMessage3);
                    if (string.IsNullOrEmpty(errorMessage3))
                    {
                        string errorMessage4 = CheckIfImageActual(shelf);
                        AddShelfInStringBuilder(shelfImageNotActualStringBuilder, errorMessage4);
                    }
                }
            }
        }

        var errors = new List<string>();
        if (emptyShelfNotLoadedErrors.Length != 0)
        {
            // A missing reference picture gets the same extra hint as a moved zone.
            errors.Add($"{Strings.Plugins.ShelfFullness.EmptyShelfNotSetError}{emptyShelfNotLoadedErrors}\n{Strings.Plugins.ShelfFullness.ShelfImageIsNotActualAdditional}");
        }

        if (unaccessibleShelfImageStrinBuilder.Length != 0)
        {
            errors.Add($"{Strings.Plugins.ShelfFullness.ShelfImageIsSmall}{unaccessibleShelfImageStrinBuilder}");
        }

        if (sideRatioErrorsStringBuilder.Length != 0)
        {
            errors.Add($"{Strings.Plugins.ShelfFullness.ShelfImageSidesRatioIsInvalid}{sideRatioErrorsStringBuilder}");
        }

        if (shelfImageNotActualStringBuilder.Length != 0)
        {
            errors.Add($"{Strings.Plugins.ShelfFullness.ShelfImageIsNotActual}{shelfImageNotActualStringBuilder}\n{Strings.Plugins.ShelfFullness.ShelfImageIsNotActualAdditional}");
        }

        return errors;
    }

    /// <summary>
    /// Метод, проверяющий, установлено ли изображение полочки, возвращает пустую строку в случае успеха, иначе - запись с именем проверенной полочки.
    /// </summary>
    private string CheckIfImageSet(ShelfZone shelf)
    {
        if (!_shelfPolygonValidatorPart.IsEmptyShelfImageMissing(shelf))
        {
            return string.Empty;
        }

        return shelf.Name;
    }

    /// <summary>
    /// Метод, проверяющий, не является ли изображение полочки слишком маленьким, возвращает пустую строку в случае успеха, иначе - запись с именем проверенной полочки.
    /// </summary>
    private string CheckIfImageTooSmall(ShelfZone shelf)
    {
        if (!_shelfPolygonValidatorPart.IsTooSmall(shelf))
        {
            return string.Empty;
        }

        return shelf.Name;
    }

    /// <summary>
    /// Метод, проверяющий, является ли разница в длинах сторон полигона в пределах нормы, возвращает пустую строку в случае успеха, иначе - запись с именем проверенной полочки.
    /// </summary>
    private string CheckIfSideRatioFits(ShelfZone shelf)
    {
        if (!_shelfPolygonValidatorPart.HasInvalidSideRatio(shelf))
        {
            return string.Empty;
        }

        return shelf.Name;
    }

    /// <summary>
    /// Метод, проверяющий, подходит ли наложенный на попилгоном слой для расчетов (не сдвигался), возвращает пустую строку в случае успеха, иначе - запись с именем проверенной полочки.
    /// </summary>
    private string CheckIfImageActual(ShelfZone shelf)
    {
        // IndexOf finds the first equal entry, so the zone must occur once in the list and the
        // scaled list must be at least as long.
        int indexOfShelf = _shelvesList.IndexOf(shelf);
        Point[] shelfOriginalContour = shelf.Contour.Points.ToArray();

        Point[] shelfScaledContour = _allScaledContours[indexOfShelf];
        if (AreContoursTheSame(shelfOriginalContour, shelfScaledContour))
        {
            return string.Empty;
        }

        return shelf.Name;
    }

    /// <summary>
    /// Метод, проверяющий, равны ли координаты двух полигонов.
    /// </summary>
    private bool AreContoursTheSame(IReadOnlyList<Point> contour, IReadOnlyList<Point> scaledContour)
    {
        // Contours with a different number of points count as changed without comparing
        // coordinates.
        if (contour.Count != scaledContour.Count)
        {
            return false;
        }

        // Points are compared pairwise in order, so the same shape with a shifted starting point
        // counts as changed.
        for (int i = 0; i < contour.Count; i++)
        {
            bool xFirstPointIsLarger = Math.Abs(contour[i].X - scaledContour[i].X) > Epsilon;
            bool yFirstPointIsLarger = Math.Abs(contour[i].Y - scaledContour[i].Y) > Epsilon;
            if (xFirstPointIsLarger || yFirstPointIsLarger)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Метод, добавлеющий запись в строку, стоящую перед ним.
    /// </summary>
    private void AddShelfInStringBuilder(StringBuilder stringBuilder, string errorMessage)
    {
        if (string.IsNullOrEmpty(errorMessage))
        {
            return;
        }

        // The first name gets a leading space and later ones a comma, e.g. " A, B", ready to
        // follow the message text.
        if (string.IsNullOrEmpty(stringBuilder.ToString()))
        {
            stringBuilder.Append(" " + errorMessage);
        }
        else
        {
            stringBuilder.Append(", " + errorMessage);
        }
    }
}
