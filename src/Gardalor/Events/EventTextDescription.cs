namespace Gardalor.Events
{
    /// <summary>The text by which an event is shown to the user.</summary>
    public class EventTextDescription
    {
        public EventTextDescription(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public override string ToString()
        {
            return Text;
        }
    }
}
