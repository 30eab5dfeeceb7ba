/*
 * Site data; RebuildLogicalDevicesTree groups devices into folders by its Description.
 */
namespace TelreVan.ProWatchDataObjects
{
    internal class PwSite
    {
        #region Public Properties

        public string SiteID { get; set; }

        public string Description { get; set; }

        public object Workstation { get; set; }

        #endregion
    }
}
