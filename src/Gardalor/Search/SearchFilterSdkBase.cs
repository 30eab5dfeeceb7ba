using System;
using System.Windows.Media;

namespace Gardalor.Search
{
    /// <summary>
    /// One filter of the unified search as a plug-in gives it (091's AutoSearchFilterBase): its settings, its kind,
    /// name and icon, its settings view, and the search parameters it makes of the search form's.
    /// </summary>
    public abstract class SearchFilterSdkBase
    {
        /// <summary>Raised when the filter's settings are edited.</summary>
        public event Action FilterSettingsChanged;

        public abstract SearchFilterSettingsBase Settings { get; }

        public abstract SearchFilterType GetFilterType();

        public abstract string Name { get; }

        public abstract PathGeometry PathData { get; }

        public abstract SearchFilterBaseUc SettingsUc { get; }

        /// <summary>Whether any criterion of the filter is set.</summary>
        public bool IsActive
        {
            get { return Settings.IsActive; }
        }

        public virtual bool HasSettings
        {
            get { return IsActive; }
        }

        public virtual bool IsReady
        {
            get { return Settings.IsReady; }
        }

        /// <summary>The search parameters the filter searches with, made of the search form's.</summary>
        public virtual SearchParams AjustSearchParams(SearchParams searchFramePartParams)
        {
            return searchFramePartParams;
        }

        protected abstract void ApplyFilterToSearchParamsInternal(SearchParams searchFramePartParams);

        public abstract void ClearSettings();

        protected void OnFilterSettingsChanged()
        {
            Action changed = FilterSettingsChanged;
            if (changed != null)
                changed();
        }
    }
}
