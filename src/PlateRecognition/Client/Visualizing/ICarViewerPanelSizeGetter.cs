/*
 * Layout sizes a car viewer panel supplies: item width, optional additional-info width, item
 * height and item count limit.
 */
using System.Windows;
using System.Windows.Controls;

namespace PlateRecognition.Client.Visualizing
{
    interface ICarViewerPanelSizeGetter
    {
        double ItemWidth { get; }
        bool ShowAdditionalInfo { get; }
        double AdditionalInfoWidth { get; }
        double OneItemHeight { get; }
        int MaxItemsCount { get; }
    }
}
