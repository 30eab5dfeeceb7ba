namespace PlateRecognition.Client
{
    /// <summary>
    /// The XAML markup extension {local:Loc Key} of the client's windows: the text of the current language for the key,
    /// as GUISDK's LocalizedString (044) gives it.
    /// </summary>
    public class Loc : GUISDK.LocalizedString
    {
        public Loc(string key) : base(key)
        {
        }

        // A key holding commas ({l:Loc text, more text}) reaches the extension cut at its commas: joined again.
        public Loc(string part1, string part2) : base(part1 + ", " + part2)
        {
        }

        public Loc(string part1, string part2, string part3) : base(part1 + ", " + part2 + ", " + part3)
        {
        }
    }
}
