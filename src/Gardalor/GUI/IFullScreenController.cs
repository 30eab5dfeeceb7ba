namespace Gardalor.GUI
{
    /// <summary>The client's full-screen area, handed to a report or a viewer panel to show an element in it.</summary>
    public interface IFullScreenController
    {
        /// <summary>The element shown now (null: none).</summary>
        System.Windows.UIElement PresentedUiElement { get; }

        /// <summary>Shows the element full screen (the three flags as the face viewer panel names them: the other elements hidden, a close button, the non-full-screen frames still coming).</summary>
        void Present(System.Windows.UIElement element, bool hideOthers = true, bool allowClose = true, bool allowNonFullscreenFrames = false);

        /// <summary>Takes the presented element off the full-screen area.</summary>
        void Hide();

        /// <summary>Raised when the shown element is hidden.</summary>
        event System.Action PresentedElementHidden;
    }
}
