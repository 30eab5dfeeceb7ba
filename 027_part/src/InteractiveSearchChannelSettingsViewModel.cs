/*
 * View model for editing one channel's interactive search settings in
 * InteractiveSearchSettingsWindow. The constructor loads a settings object, or the defaults, into
 * notifying properties, and BuildSettings packs them back into a new settings object. The four
 * size properties also keep localized percentage captions in step. Three detection switches map
 * onto flags of ObjectClasses and never let the set become empty. The constructor also starts an
 * asynchronous server check whose outcome lands in IsErrorOccured and ErrorMessage.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using Gardalor.Analysis;
using Gardalor.Analysis.VideoAnalysts;
using GUISDK;
using GUISDK.GuiEngine;
using GUISDK.Helpers;
using InteractiveSearch.Common;
using Localization;
using Strings = Localization.Strings;

[View(typeof(InteractiveSearchSettingsWindow))]
internal class InteractiveSearchChannelSettingsViewModel : BaseViewModel
{
    #region Private fieleds
    private readonly ISettingsHost _settingsHost;
    /// <summary>
    /// Channel identifier fixed at construction and exposed read-only through ChannelId.
    /// </summary>
    private readonly Guid _id;
    #endregion

    #region Constructors

    public InteractiveSearchChannelSettingsViewModel(Guid channelId, ISettingsHost settingsHost, InteractiveSearchChannelSettings settings)
    {
        _id = channelId;
        _settingsHost = settingsHost;
        // A null settings argument falls back to GetDefaultSettings; otherwise a new instance is
        // built from the one passed rather than using it directly.
        var param = settings != null ? new InteractiveSearchChannelSettings(settings) : InteractiveSearchChannelSettings.GetDefaultSettings();
        // Assigning through the setters rather than backing fields also fills the size captions,
        // except where a value equals what the getter already returns.
        MinObjWidth = param.MinObjWidth;
        MaxObjWidth = param.MaxObjWidth;
        MinObjHeight = param.MinObjHeight;
        MaxObjHeight = param.MaxObjHeight;
        MinObjX = param.MinObjX;
        MaxObjX = param.MaxObjX;
        MinObjY = param.MinObjY;
        MaxObjY = param.MaxObjY;
        DetectionZone = param.DetectionZone;
        IsIndexerEnabled = param.IsIndexing;
        ObjectClasses = param.DetectionClasses;
		// Deliberately not awaited: the constructor returns at once and the error properties
		// change later, with any exception caught and logged inside the method.
		CheckDetectorModuleStateAsync();
    }

    #endregion

    #region Public properties
    public Guid ChannelId
    {
        get { return _id; }
    }

    public float MaxObjHeight
	{
		get { return NotifyPropertyGet(() => MaxObjHeight); }
		set
		{
			// Skips both the caption and the notification when the value is unchanged.
			if (MaxObjHeight == value) return;
			// The caption shows the fraction as a whole percent, truncated rather than rounded;
			// for example, 0.456 gives (int)45.6 = 45.
			MaxObjHeightText = string.Format(Strings.Configurator.ChannelSettingsEditor.MaxHeightFrame, (int)(value * 100));
			NotifyPropertySet(() => MaxObjHeight, value);
		}
	}

	public string MaxObjHeightText
	{
		get
		{
			return NotifyPropertyGet(() => MaxObjHeightText);
		}
		set
		{
			NotifyPropertySet(() => MaxObjHeightText, value);
		}
	}

	public float MaxObjWidth
	{
		get
		{
			return NotifyPropertyGet(() => MaxObjWidth);
		}
		set
		{
			if (MaxObjWidth == value) return;
			MaxObjWidthText = string.Format(Strings.Configurator.ChannelSettingsEditor.MaxWidthFrame, (int)(value * 100));
			NotifyPropertySet(() => MaxObjWidth, value);
		}
	}

	public string MaxObjWidthText 
	{ 
		get 
		{ 
			return NotifyPropertyGet(() => MaxObjWidthText); 
		} 
		set 
		{  
			NotifyPropertySet(() => MaxObjWidthText, value);
		} 
	}

	public float MinObjHeight
	{
		get
		{
			return NotifyPropertyGet(() => MinObjHeight);
		}
		set
		{
			if (MinObjHeight == value) return;
			MinObjHeightText = string.Format(Strings.Configurator.ChannelSettingsEditor.MinHeightFrame, (int)(value * 100));
			NotifyPropertySet(() => MinObjHeight, value);
		}
	}

	public string MinObjHeightText 
	{ 
		get 
		{ 
			return NotifyPropertyGet(() => MinObjHeightText); 
		} 
		set 
		{ 
			NotifyPropertySet(() => MinObjHeightText, value);
		} 
	}

	public float MinObjWidth
	{
		get
		{
			return NotifyPropertyGet(() => MinObjWidth);
		}
		set
		{
			if (MinObjWidth == value) return;
			MinObjWidthText = string.Format(Strings.Configurator.ChannelSettingsEditor.MinWidthFrame, (int)(value * 100));
			NotifyPropertySet(() => MinObjWidth, value);
		}
	}

	public string MinObjWidthText 
	{ 
		get 
		{
			return NotifyPropertyGet(() => MinObjWidthText); 
		} 
		set 
		{ 
            NotifyPropertySet(() => MinObjWidthText,value);
		} 
	}

	/// <summary>
	/// The position bounds have no caption and no equality check, so every assignment goes straight
	/// to NotifyPropertySet.
	/// </summary>
	public float MaxObjX
	{
		get
		{
			return NotifyPropertyGet(() => MaxObjX);
		}
		set
		{
			NotifyPropertySet(() => MaxObjX, value);
		}
	}

	public float MaxObjY
	{
		get
		{
			return NotifyPropertyGet(() => MaxObjY);
		}
		set
		{
			NotifyPropertySet(() => MaxObjY, value);
		}
	}

	public float MinObjX
	{
		get
		{
			return NotifyPropertyGet(() => MinObjX);
		}
		set
		{
			NotifyPropertySet(() => MinObjX, value);
		}
	}

	public float MinObjY
	{
		get
		{
			return NotifyPropertyGet(() => MinObjY);
		}
		set
		{
			NotifyPropertySet(() => MinObjY, value);
		}
	}

	public bool IsIndexerEnabled
	{
		get
		{
			return NotifyPropertyGet(() => IsIndexerEnabled);
		}
		set
		{
			// Switching the indexer from off to on also turns on person detection before the new
			// value is stored; switching it off leaves ObjectClasses as it is.
			if (!IsIndexerEnabled && value) UsePeopleDetection = true;
			NotifyPropertySet(() => IsIndexerEnabled, value);
		}
	}

	public ZoneBase DetectionZone
	{
		get
		{
			return NotifyPropertyGet(() => DetectionZone);
		}
		set
		{
			NotifyPropertySet(() => DetectionZone, value);
		}
    }

    public DetectionClasses ObjectClasses
    {
        get { return NotifyPropertyGet(() => ObjectClasses); }
        set { NotifyPropertySet(() => ObjectClasses, value); }
    }

    public Boolean UseVehicleDetection
    {
        get
        {
            // Has no storage of its own; the value is read from the Motor flag each time.
            return ObjectClasses.HasFlag(DetectionClasses.Motor);
        }
        set
        {
            // The previous flags are kept so that the change can be undone when it would leave no
            // class selected.
            var oldValue = ObjectClasses;
            if (value) ObjectClasses |= DetectionClasses.Motor;
            else ObjectClasses &= ~DetectionClasses.Motor;

            // At least one class must stay selected: with ObjectClasses equal to Motor alone,
            // setting false gives None, so Motor is restored.
            if (ObjectClasses == DetectionClasses.None) ObjectClasses = oldValue;
            // Notifies with the actual flag state rather than the requested value, so a refused
            // uncheck reports true and the bound control returns to checked.
            NotifyPropertySet(() => UseVehicleDetection, ObjectClasses.HasFlag(DetectionClasses.Motor));
        }
    }

    public Boolean UsePeopleDetection
    {
        get
        {
            return ObjectClasses.HasFlag(DetectionClasses.Person);
        }
        set
        {
            var oldValue = ObjectClasses;
            // Same rule as vehicle detection: the Person flag toggles, but clearing the last
            // selected class is reverted.
            if (value) ObjectClasses |= DetectionClasses.Person;
            else ObjectClasses &= ~DetectionClasses.Person;

            if (ObjectClasses == DetectionClasses.None) ObjectClasses = oldValue;
            NotifyPropertySet(() => UsePeopleDetection, ObjectClasses.HasFlag(DetectionClasses.Person));
        }
    }
    public Boolean UseOtherCategoriesDetection
    {
        get
        {
            return ObjectClasses.HasFlag(DetectionClasses.Others);
        }
        set
        {
            var oldValue = ObjectClasses;
            // Same toggle-and-revert rule, applied to the Others flag.
            if (value) ObjectClasses |= DetectionClasses.Others;
            else ObjectClasses &= ~DetectionClasses.Others;

            if (ObjectClasses == DetectionClasses.None) ObjectClasses = oldValue;
            NotifyPropertySet(() => UseOtherCategoriesDetection, ObjectClasses.HasFlag(DetectionClasses.Others));
        }
    }

    public String ErrorMessage
    {
        get { return NotifyPropertyGet(() => ErrorMessage); }
        set { NotifyPropertySet(() => ErrorMessage, value); }
    }
    public Boolean IsErrorOccured
    {
        get { return NotifyPropertyGet(() => IsErrorOccured); }
        set { NotifyPropertySet(() => IsErrorOccured, value); }
    }
    #endregion

    #region Public methods

	public InteractiveSearchChannelSettings BuildSettings()
	{
		// The minimum rectangle takes the Min X, Y, width and height; the maximum rectangle takes
		// the Max ones. The WPF Rect constructor throws if a width or height is negative.
		return new InteractiveSearchChannelSettings(new Rect(MinObjX,MinObjY,MinObjWidth,MinObjHeight), new Rect(MaxObjX, MaxObjY, MaxObjWidth, MaxObjHeight),DetectionZone, IsIndexerEnabled, ObjectClasses);
	}

    #endregion

    #region Priate methods
    private async Task<Boolean?> CheckModuleStateAsync()
	{
		try  
		{
			// The server call runs on a task created with LongRunning, keeping the blocking
			// request off the caller's thread. A result that is not a boxed Boolean becomes null
			// through the as cast.
			var receiveTask = new Task<Boolean?>(() => _settingsHost.GetAdditionalInfoFromServer() as Boolean?,TaskCreationOptions.LongRunning);
			receiveTask.Start();
			Boolean? response = await receiveTask;				
			return response;
		}
		catch (Exception ex)
		{
			// After logging, control falls through to return null, which the caller reports as a
			// connection error.
			LogHelper.GetLogger("InteractiveSearch").LogException(ex, "InteractiveSearch. Failed to receive data from server.");
		}
		return null;
	}
	private async Task CheckDetectorModuleStateAsync()
	{
		try 
		{
			var response = await CheckModuleStateAsync();
			// There are three outcomes: true means no error and an empty message, false gives the
			// NeuroLibFull message, and null gives the connection error followed by the server
			// URL.
			if (response.HasValue)
			{
				// The flag is cleared first and raised again only in the false branch.
				IsErrorOccured = false;
				if (response.Value)
                {
                    ErrorMessage = string.Empty;
                }
				else
                {
					ErrorMessage = String.Format("{0}", Strings.Plugins.NeuroLibFull);
					IsErrorOccured = true;
				}
			}
			else
            {
				IsErrorOccured = true;
				ErrorMessage = String.Format("{0} {1}", Strings.Plugins.ServerConnectionError, _settingsHost.ServerUrl);
			}
		}
		catch (Exception ex)
		{
			// Failures of the check are logged only, so the error properties keep their previous
			// values.
			LogHelper.GetLogger("InteractiveSearch").LogException(ex, "InteractiveSearch. Failed to check module state.");
		}
    }
    #endregion
}
