namespace Gardalor.GUI
{
    /// <summary>The client's full-screen area, handed to a report or a viewer panel to show an element in it.</summary>
    public interface IFullScreenController
    {
        /// <summary>The element shown now (null: none).</summary>
        System.Windows.UIElement PresentedUiElement { get; }

        /// <summary>Shows the element full screen (the three flags as the viewers' callers pass them).</summary>
        void Present(System.Windows.UIElement element, bool canClose = true, bool closeOnEscape = true, bool isArchiveViewer = false);

        /// <summary>Takes the presented element off the full-screen area.</summary>
        void Hide();

        /// <summary>Raised when the shown element is hidden.</summary>
        event System.Action PresentedElementHidden;
    }
}
