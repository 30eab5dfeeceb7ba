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
    }
}
