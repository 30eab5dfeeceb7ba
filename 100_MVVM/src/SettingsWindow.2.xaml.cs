/*
 * Settings dialog that edits a ZoneAnalystSettings built from the one passed in, or defaults when
 * null, and exposes it through Settings. The window is its own DataContext, so its string
 * properties bind to the fields. Each setter parses the text, writes the setting and raises
 * PropertyChanged.
 */
using AbandonedObjectDetection;
using System;
using System.Globalization;
using System.Windows;
using VIBlend.WPF.Controls;
using System.ComponentModel;

/// <summary>
/// Логика взаимодействия для SettingsWindow.xaml
/// </summary>
public partial class AbandonedObjectSettingsWindow : Window, INotifyPropertyChanged
{
	private readonly ZoneAnalystSettings _settings;
	private readonly CultureInfo _culture;

	public AbandonedObjectSettingsWindow(ZoneAnalystSettings settings)
	{
		InitializeComponent();
		_settings = settings == null ? ZoneAnalystSettings.DefaultSettings() : new ZoneAnalystSettings(settings);
		DataContext = this;
		// Fixed en-US culture makes size factors use a dot decimal separator whatever the user's
		// locale. Example: "0.25" becomes 0.25.
		_culture = new CultureInfo("en-US");
	}

	public ZoneAnalystSettings Settings { get { return _settings; } }

	public string StWarningTime
	{
		get
		{
			return _settings.WarningTime.ToString();
		}
		set
		{
			// Parsed with the current culture, matching the getter.
			_settings.WarningTime = TimeSpan.Parse(value);
			// If TimeSpan.Parse throws on invalid text, the setting stays unchanged and no change
			// is raised.
			OnPropertyChanged("StWarningTime");
		}
	}

	public string StAlarmTime
	{
		get
		{
			return _settings.AlarmTime.ToString();
		}
		set
		{
			_settings.AlarmTime = TimeSpan.Parse(value);
			OnPropertyChanged("StAlarmTime");
		}
	}


	public string StMinObjWidth
	{
		get
		{
			return _settings.MinObjectWidthKoef.ToString(_culture);
		}
		set
		{
			_settings.MinObjectWidthKoef = Convert.ToDouble(value, _culture);
			OnPropertyChanged("StMinObjWidth");
		}
	}

	public string StMinObjHeight
	{
		get
		{
			return _settings.MinObjectHeightKoef.ToString(_culture);
		}
		set
		{
			_settings.MinObjectHeightKoef = Convert.ToDouble(value, _culture);
			OnPropertyChanged("StMinObjHeight");
		}
	}

	public string StMaxObjWidth
	{
		get
		{
			return _settings.MaxObjectWidthKoef.ToString(_culture);
		}
		set
		{
			_settings.MaxObjectWidthKoef = Convert.ToDouble(value, _culture);
			OnPropertyChanged("StMaxObjWidth");
		}
	}

	public string StMaxObjHeight
	{
		get
		{
			return _settings.MaxObjectHeightKoef.ToString(_culture);
		}
		set
		{
			_settings.MaxObjectHeightKoef = Convert.ToDouble(value, _culture);
			OnPropertyChanged("StMaxObjHeight");
		}
	}

	private void OnCloseButtonClick(object sender, RoutedEventArgs e)
	{
		Close();
	}

	public event PropertyChangedEventHandler PropertyChanged;
	protected void OnPropertyChanged(String info)
	{
		// Copies the delegate first so a handler removed between the null check and the call
		// cannot cause a null reference.
		var handler = PropertyChanged;
		if (handler != null)
			handler(this, new PropertyChangedEventArgs(info));
	}
}
