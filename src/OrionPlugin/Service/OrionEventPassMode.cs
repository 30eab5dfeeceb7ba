/*
 * Three pass directions, each tagged with a Description key string; zero means no direction was
 * chosen.
 */
using System.ComponentModel;


namespace OrionPlugin.Service
{
    public enum OrionEventPassMode
    {
        /// <summary>
        /// Being zero, NotSelected is what an uninitialized field of this type holds.
        /// </summary>
        [Description("Plugins.Integration.Orion.PassMode.NotSelected")]
        NotSelected = 0,
        [Description("Plugins.Integration.Orion.PassMode.Input")]
        Input,
        [Description("Plugins.Integration.Orion.PassMode.Output")]
        Output
    }
}
