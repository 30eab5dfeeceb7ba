namespace Gardalor.GUI
{
    /// <summary>The client's full-screen area, handed to a report or a viewer panel to show an element in it.</summary>
    public interface IFullScreenController
    {
    }
}
