using System;

namespace Gardalor.ClientServer.Config
{
    /// <summary>
    /// The display text of an enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DetailAttribute : Attribute
    {
        public DetailAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
