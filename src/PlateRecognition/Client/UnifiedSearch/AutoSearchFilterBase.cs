/*
 * Connects a vehicle search filter to the search framework. An AutoSearchFilterSettingsBase holds
 * the stored criteria and is returned as Settings. The settings view is bound to an
 * AutoSearchParams view model, and its SettingsChange event copies the edited values back into the
 * settings object. When a search runs, AjustSearchParams builds fresh AutoSearchParams from those
 * stored settings and takes only the time range and object count from the caller.
 */
using System.Windows;
using System.Windows.Controls;
using AutoVPRSPlugin;
using System.Windows.Media;
using GUISDK.Themes;
using Localization;
using Gardalor.Search;
using PlateRecognition.Common;
using PlateRecognition.Common.Database;
using Strings = Localization.Strings;

namespace PlateRecognition.Client.UnifiedSearch
{
   public class AutoSearchFilterBase : SearchFilterSdkBase
   {
      /// <summary>
      /// Settings view, created on the first read of SettingsUc and reused after that.
      /// </summary>
      private AutoSearch _autoSearch;
      /// <summary>
      /// View model bound to _autoSearch; SaveSettings copies its values into the settings object.
      /// </summary>
      private AutoSearchParams _autoSearchParams;

      /// <summary>
      /// Creates the settings object that this filter owns and exposes through Settings and
      /// IsReady.
      /// </summary>
      public AutoSearchFilterBase() : base( )
      {
         if ( null == _autoSearchFilterSettingsBase )
            _autoSearchFilterSettingsBase = new AutoSearchFilterSettingsBase( );
      }

      private readonly AutoSearchFilterSettingsBase _autoSearchFilterSettingsBase;

      public override SearchFilterSettingsBase Settings
      {
         get
         {
            return _autoSearchFilterSettingsBase;
         }
      }

      public override SearchFilterType GetFilterType()
      {
         return SearchFilterType.AutoPlate;
      }

      public override bool HasSettings
      {
         get
         {
            return IsActive;
         }
      }

      public override string Name
      {
         get
         {
            return Strings.AutoVPRSPlugin.ArchiveSearch.SearchFilterName;
         }
      }

      public override PathGeometry PathData
      {
         get
         {
            return GUISDK.Themes.PathIconDictionary.GetTemplateByName( "Car32Px" );
         }
      }

      /// <summary>
      /// The incoming params supply only fromTime, toTime and objectsNum. Every vehicle criterion
      /// comes from the stored settings passed to the AutoSearchParams constructor, so edits reach
      /// a search only after SaveSettings has run.
      /// </summary>
      public override SearchParams AjustSearchParams( SearchParams searchFramePartParams )
      {
         SearchParams autoSearchParams = new AutoSearchParams( _autoSearchFilterSettingsBase );

         autoSearchParams.fromTime = searchFramePartParams.fromTime;
         autoSearchParams.toTime = searchFramePartParams.toTime;
         autoSearchParams.objectsNum = searchFramePartParams.objectsNum;

         return autoSearchParams;
      }       

      protected override void ApplyFilterToSearchParamsInternal( SearchParams searchFramePartParams )
      {

      }

      /// <summary>
      /// Creates the view and its view model on first access, then binds the view model as
      /// DataContext and subscribes SaveSettings to its SettingsChange event.
      /// </summary>
      public override SearchFilterBaseUc SettingsUc
      {
         get
         {
            if ( null == _autoSearch )
               _autoSearch = new AutoSearch( );
            if ( null == _autoSearchParams )
            {
               _autoSearchParams = new AutoSearchParams( _autoSearchFilterSettingsBase );
            }

            _autoSearch.DataContext = _autoSearchParams;

            _autoSearchParams.SettingsChange += SaveSettings;

            return _autoSearch;
         }
      }

      /// <summary>
      /// Settings keep every criterion as a string, so Directions and Groups are turned into
      /// strings with ToString. Listeners are told only after all nine values are copied, so they
      /// never see a partial update.
      /// </summary>
      private void SaveSettings( )
      {
         _autoSearchFilterSettingsBase.CarBrand = _autoSearchParams.CarBrand;
         _autoSearchFilterSettingsBase.CarColor = _autoSearchParams.CarColor;
         _autoSearchFilterSettingsBase.AdditionalInfo = _autoSearchParams.AdditionalInfo;
         _autoSearchFilterSettingsBase.FirstName = _autoSearchParams.FirstName;
         _autoSearchFilterSettingsBase.LastName = _autoSearchParams.LastName;
         _autoSearchFilterSettingsBase.Patronymic = _autoSearchParams.Patronymic;
         _autoSearchFilterSettingsBase.PlateString = _autoSearchParams.PlateString;
         _autoSearchFilterSettingsBase.Directions = _autoSearchParams.Directions.ToString();
         _autoSearchFilterSettingsBase.Groups = _autoSearchParams.Groups.ToString();

         OnFilterSettingsChanged();
      }

      /// <summary>
      /// Clearing goes through the view model's ClearCommand rather than resetting the settings
      /// object directly.
      /// </summary>
      public override void ClearSettings()
      {
         _autoSearchParams.ClearCommand.Execute( null );
      }

      public override bool IsReady
      {
         get
         {
            // Defers to the settings object, whose IsReady returns true.
            return _autoSearchFilterSettingsBase.IsReady;
         }
      }
   }
}
