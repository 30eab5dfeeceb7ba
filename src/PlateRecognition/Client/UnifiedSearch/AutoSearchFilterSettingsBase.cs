/*
 * Holds the nine text criteria of a vehicle search: plate, brand, colour, three name parts,
 * groups, directions and extra info. An empty string means a criterion is unset. The constructor
 * and Deactivate set every field to "", IsActive reports whether any criterion is set, and
 * NotEquals compares the criteria field by field.
 */
using System.Windows;
using Gardalor.Search;
using Localization;
using AutoVPRSPlugin;

namespace PlateRecognition.Client.UnifiedSearch
{
   public class AutoSearchFilterSettingsBase : SearchFilterSettingsBase
   {
      private string _plateString;
      private string _carBrand;
      private string _carColor;
      private string _lastName;
      private string _firstName;
      private string _patronymic;
      private string _groups;
      private string _directions;
      private string _additionalInfo;

      #region properties

      /// <summary>
      /// The setters only assign the value; they raise no change notification, so nothing is told
      /// about the change.
      /// </summary>
      public string PlateString
      {
         get
         {
            return _plateString;
         }
         set
         {
            if( value != _plateString)
               _plateString = value;
         }
      }

      public string CarBrand
      {
         get
         {
            return _carBrand;
         }
         set
         {
            if( value != _carBrand)
               _carBrand = value;
         }
      }

      public string CarColor
      {
         get
         {
            return _carColor;
         }
         set
         {
            if( value != _carColor)
               _carColor = value;
         }
      }

      public string LastName
      {
         get
         {
            return _lastName;
         }
         set
         {
            if( value != _lastName)
               _lastName = value;
         }
      }

      public string FirstName
      {
         get
         {
            return _firstName;
         }
         set
         {
            if( value != _firstName)
               _firstName = value;
         }
      }

      public string Patronymic
      {
         get
         {
            return _patronymic;
         }
         set
         {
            if( value != _patronymic)
               _patronymic = value;
         }
      }

      public string Groups
      {
         get
         {
            return _groups;
         }
         set
         {
            if( value != _groups)
               _groups = value;
         }
      }

      public string Directions
      {
         get
         {
            return _directions;
         }
         set
         {
            if( value != _directions)
               _directions = value;
         }
      }

      public string AdditionalInfo
      {
         get
         {
            return _additionalInfo;
         }
         set
         {
            if( value != _additionalInfo)
               _additionalInfo = value;
         }
      }

      #endregion

      /// <summary>
      /// Starts every criterion at "" rather than null, so IsActive and NotEquals compare against
      /// empty strings from the start. A new instance is therefore inactive.
      /// </summary>
      public AutoSearchFilterSettingsBase( )
      {
         AdditionalInfo = "";
         FirstName = "";
         LastName = "";
         Patronymic = "";
         PlateString = "";
         CarBrand = "";
         CarColor = "";
         Groups = "";
         Directions = "";
      }

      /// <summary>
      /// A null argument, or settings of another filter type, fails the type test and counts as
      /// different. Otherwise the result is true as soon as any one of the nine strings differs,
      /// with ordinal string comparison.
      /// </summary>
      public override bool NotEquals( SearchFilterSettingsBase otherSettings )
      {
         if ( !( otherSettings is AutoSearchFilterSettingsBase ) )
            return true;

         AutoSearchFilterSettingsBase otherAutoSetting = otherSettings as AutoSearchFilterSettingsBase;

         return ( PlateString != otherAutoSetting.PlateString
            || CarBrand != otherAutoSetting.CarBrand
            || CarColor != otherAutoSetting.CarColor
            || LastName != otherAutoSetting.LastName
            || FirstName != otherAutoSetting.FirstName
            || Patronymic != otherAutoSetting.Patronymic
            || Groups != otherAutoSetting.Groups
            || Directions != otherAutoSetting.Directions
            || AdditionalInfo != otherAutoSetting.AdditionalInfo);
      }

      /// <summary>
      /// Checks each criterion against "" only, so a criterion set to null counts as set. For
      /// example, PlateString = null with all others "" gives true.
      /// </summary>
      public override bool IsActive
      {
         get
         {
            return ( PlateString != "" || CarBrand != "" || CarColor != "" || LastName != ""
            || FirstName != "" || Patronymic != "" || Groups != "" || Directions != ""
            || AdditionalInfo != "");
         }
      }

      /// <summary>
      /// Always ready: any combination of criteria, including none, is accepted.
      /// </summary>
      public override bool IsReady
      {
         get
         {
            return true;
         }
      }

      /// <summary>
      /// Returns every criterion to "", which makes IsActive false.
      /// </summary>
      public override void Deactivate( )
      {
         PlateString = "";
         CarBrand = "";
         CarColor = "";
         LastName = "";
         FirstName = "";
         Patronymic = "";
         AdditionalInfo = "";
         Groups = "";
         Directions = "";
      }
   }
}
