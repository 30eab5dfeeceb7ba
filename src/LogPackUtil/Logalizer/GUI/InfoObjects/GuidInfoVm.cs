/*
 * Bindable pair of a GUID string and a name.
 */
using GUISDK.Helpers;

namespace LogPackUtil.Logalizer.GUI.InfoObjects
{
    /// <inheritdoc />
    /// <summary>
    /// Provides data bindings for GuidInfo.
    /// </summary>
    internal class GuidInfoVm : BaseViewModel
    {
        #region Bindable Properties

        public string Guid
        {
            get { return NotifyPropertyGet(() => Guid); }
            set { NotifyPropertySet(() => Guid, value); }
        }

        public string Name
        {
            get { return NotifyPropertyGet(() => Name); }
            set { NotifyPropertySet(() => Name, value); }
        }

        #endregion Bindable Properties

        public GuidInfoVm()
        {
            // Both values start empty rather than null, so bindings show blank text for an object
            // made without arguments.
            Guid = string.Empty;
            Name = string.Empty;
        }
        
        /// <summary>
        /// Runs the parameterless constructor first and then overwrites both values with the
        /// arguments, so a null argument still ends up null.
        /// </summary>
        public GuidInfoVm(string guid, string name) : this()
        {
            Guid = guid;
            Name = name;
        }
    }
}
