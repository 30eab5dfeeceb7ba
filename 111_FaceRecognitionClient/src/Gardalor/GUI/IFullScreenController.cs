namespace Gardalor.GUI
{
    /// <summary>The client's full-screen area, handed to a report or a viewer panel to show an element in it.</summary>
    public interface IFullScreenController
    {
        /// <summary>The element shown now (null: none).</summary>
        System.Windows.UIElement PresentedUiElement { get; }

        /// <summary>Shows the element full screen; the last flag: with the frames of the non-full-screen view.</summary>
        void Present(System.Windows.UIElement element, bool flag1, bool flag2, bool withNonFullScreenFrames);

        /// <summary>Raised when the shown element is hidden.</summary>
        event System.Action PresentedElementHidden;
    }
}
