/*
 * Builds the view model for one face-detection row in the event report from a raw event, an
 * optional face-database record and the face context. The constructor turns the event into display
 * values (gender, age, emotion, temperature, similarity), copies the record's name fields and up
 * to three of its groups, and can start loading the face image. Four commands only raise events
 * that carry this item, leaving the actions to subscribers. CompareTo orders rows newest first for
 * the scrollable list, and Equals treats rows with the same time and Id as one.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Media;
using Gardalor.GUI;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.FaceDatabase;
using FaceRecognition.Client.Visualizing;
using FaceRecognition.Common;
using FaceRecognition.Events;
using GUISDK;
using RelayCommand = GUISDK.Controls.RelayCommand;

namespace FaceRecognition.Client.Report
{
	internal class FaceReportRecordVm : FaceViewerItemVm, IScrollableListViewItem, IComparable
	{
		#region [+] CONSTANTS ...

		/// <summary>
		/// Caps the groups turned into list items; IsGroupsCountExceeded reports when the record
		/// has more.
		/// </summary>
		private const int MaxGroupsCountInList = 3;
		private const int ImageHeight = 58;

		#endregion
		#region [+] EVENTS ...

		public event Action DoubleClickExecuted;
		public event Action<FaceReportRecordVm> SettingFaceForArchive;
		public event Action<FaceReportRecordVm> AddingToFaceDatabase;
		public event Action<FaceReportRecordVm> AddingFaceToRecord;

		#endregion
		#region [+] PROPERTIES ...

		public bool IsArchiveSearchAvailable
		{
			get { return NotifyPropertyGet(() => IsArchiveSearchAvailable); }
			set { NotifyPropertySet(() => IsArchiveSearchAvailable, value); }
		}

		public bool IsFaceRecognitionAvailable
		{
			get { return NotifyPropertyGet(() => IsFaceRecognitionAvailable); }
			set { NotifyPropertySet(() => IsFaceRecognitionAvailable, value); }
		}

		public bool IsArchiveFrameEnabled
		{
			get { return NotifyPropertyGet(() => IsArchiveFrameEnabled); }
			set { NotifyPropertySet(() => IsArchiveFrameEnabled, value); }
		}

		public bool IsEditCatalogDisabled
		{
			get { return NotifyPropertyGet(() => IsEditCatalogDisabled); }
			set { NotifyPropertySet(() => IsEditCatalogDisabled, value); }
		}

		public bool IsAlarmTemperature
		{
			get { return NotifyPropertyGet(() => IsAlarmTemperature); }
			set { NotifyPropertySet(() => IsAlarmTemperature, value); }
		}

		public string TemperatureDegreesCelsius
		{
			get { return NotifyPropertyGet(() => TemperatureDegreesCelsius); }
			set { NotifyPropertySet(() => TemperatureDegreesCelsius, value); }
		}

		public ICommand DoubleClickCommand { get; }
		public ICommand SetFaceForArchiveCommand { get; }
		public ICommand AddToFaceDatabaseCommand { get; }
		public ICommand AddFaceToRecordCommand { get; }

		public int Confidence
		{
			get { return NotifyPropertyGet(() => Confidence); }
			set { NotifyPropertySet(() => Confidence, value); }
		}

		public FaceGender Gender
		{
			get { return NotifyPropertyGet(() => Gender); }
			set { NotifyPropertySet(() => Gender, value); }
		}

		public int Age
		{
			get { return NotifyPropertyGet(() => Age); }
			set { NotifyPropertySet(() => Age, value); }
		}

		public FaceEmotion Emotion
		{
			get { return NotifyPropertyGet(() => Emotion); }
			set { NotifyPropertySet(() => Emotion, value); }
		}

		public SelectedEmotion SelectedEmotion
		{
			get { return NotifyPropertyGet(() => SelectedEmotion); }
			set { NotifyPropertySet(() => SelectedEmotion, value); }
		}

		public string EmotionConfidence
		{
			get { return NotifyPropertyGet(() => EmotionConfidence); }
			set { NotifyPropertySet(() => EmotionConfidence, value); }
		}

		public bool IsGroupsCountExceeded
		{
			get { return NotifyPropertyGet(() => IsGroupsCountExceeded); }
			set { NotifyPropertySet(() => IsGroupsCountExceeded, value); }
		}

		public bool CanUseDatabase
		{
			get { return NotifyPropertyGet(() => CanUseDatabase); }
			set { NotifyPropertySet(() => CanUseDatabase, value); }
		}

		#endregion

		public FaceReportRecordVm(FaceDetectedNotifyEvent rawEvent, string channelName, FaceRecord nullableRecord,
			Guid channelId, IFaceContext faceContext, bool needDownloadPhoto, FaceDatabaseClientCache faceDatabaseCache)
			: base(rawEvent, channelId, nullableRecord, ImageHeight, channelName, faceDatabaseCache)
		{
			// A covered face gets unknown gender and emotion, an empty emotion confidence, and Age
			// int.MinValue, which the range check after InitializeConfidence turns into 0 unless a
			// FormatException skips it.
			Gender = rawEvent.IsFaceCovered ? FaceGender.Unknown : (FaceGender)rawEvent.Gender;
			Age = rawEvent.IsFaceCovered ? int.MinValue : rawEvent.Age;
			Emotion = rawEvent.IsFaceCovered ? FaceEmotion.Unknown : (FaceEmotion)rawEvent.Emotion;
			SelectedEmotion = ConvertEmotionToSelectedEmotion(Emotion);
			// Example: EmotionConfidence 0.734 gives Math.Round(73.4) = 73, shown as "73%";
			// Math.Round rounds a midpoint to the even neighbour.
			EmotionConfidence = rawEvent.IsFaceCovered
				? string.Empty
				: $"{Math.Round(rawEvent.EmotionConfidence * 100)}%";

			// Temperature is shown only when detection is enabled for the channel and the reading
			// is above 0.01. The "00.0" format with the invariant culture turns 36.64 into
			// "36.6°C" and 9.5 into "09.5°C", and the alarm threshold is inclusive.
			if (faceContext.IsTemperatureDetectionEnabledOnChannel(channelId) && rawEvent.TemperatureDegreesCelsius > 0.01)
			{
				TemperatureDegreesCelsius = $"{rawEvent.TemperatureDegreesCelsius.ToString("00.0", CultureInfo.InvariantCulture)}°C";
				var alarmTemperature = faceContext.GetAlarmTemperatureDegreesCelsiusOrDefault(channelId);
				IsAlarmTemperature = rawEvent.TemperatureDegreesCelsius >= alarmTemperature;
			}

			// Marks the image as not loaded before the optional download started at the end of the
			// constructor.
			PhotoFaceItemVm.IsFaceImageLoaded = false;

			CanUseDatabase = faceContext.PluginToolSet.CanUseDatabase;

			// Must exist before the group loop, which reads its Count.
			FaceDatabaseGroupItems = new ObservableCollection<FaceDatabaseGroupItemVm>();

			DoubleClickCommand = new RelayCommand(o => DoubleClickExecuted?.Invoke());
			SetFaceForArchiveCommand = new RelayCommand(o => SettingFaceForArchive?.Invoke(this));
			AddToFaceDatabaseCommand = new RelayCommand(o => AddingToFaceDatabase?.Invoke(this));
			AddFaceToRecordCommand = new RelayCommand(o => AddingFaceToRecord?.Invoke(this));

			if (nullableRecord != null)
			{
				// Keeps every group of the record, while only the first three become list items.
				_databaseFaceGroups = nullableRecord.Groups;

				foreach (var faceGroup in nullableRecord.Groups)
				{
					// The check runs at the top of each pass. With five groups, three are added,
					// the fourth pass sees Count 3, sets the flag and stops. With exactly three
					// groups the loop ends while the flag is still false.
					IsGroupsCountExceeded = FaceDatabaseGroupItems.Count >= MaxGroupsCountInList;
					if (IsGroupsCountExceeded)
					{
						break;
					}
					var faceGroupColor = new SolidColorBrush(BrushColorIntConverterHelper.GetColorFromInt(faceGroup.Color));
					var faceDatabaseGroup = new FaceDatabaseGroupItemVm(faceGroup.Name, faceGroupColor);
					FaceDatabaseGroupItems.Add(faceDatabaseGroup);
				}

				FirstName = nullableRecord.FirstName;
				LastName = nullableRecord.LastName;
				Patronymic = nullableRecord.Patronymic;
				AdditionalInfo = nullableRecord.AdditionalInfo;
				PhotoFaceItemVm.DatabaseFaceId = nullableRecord.Id;
			}

			// A FormatException is swallowed and leaves Age unchecked. Otherwise an age outside
			// 0..100, such as 130 or the int.MinValue of a covered face, becomes 0.
			try
			{
                InitializeConfidence();
				if (Age > 100 || Age < 0)
				{
					Age = 0;
				}
			}
			catch (FormatException)
			{
			}

           
            IsEditCatalogDisabled = !faceContext.PluginToolSet.CanAccessEditingAnalystPluginsInClient;

            if (needDownloadPhoto)
			{
				PhotoFaceItemVm.DownloadFaceImageAsync();
			}

		}

		/// <summary>
		/// Turns the event's Similarity into a whole percentage by flooring, so 0.876 gives 87 and
		/// 0.999 gives 99. A result outside 0..100 becomes 0, and with no event Confidence keeps
		/// its current value.
		/// </summary>
		private void InitializeConfidence()
		{
			if (Event == null)
			{
				return;
			}
			
			Confidence = (int) Math.Floor(Event.Similarity * 100);

			if (Confidence > 100 || Confidence < 0)
			{
				Confidence = 0;
				return;
			}
			// Exact 100 is reported as 99 and exact 0 as 1, so valid values never show either bound.
			if (Confidence == 100)
			{
				Confidence = 99;
			}
			else if (Confidence == 0)
			{
				Confidence = 1;
			}
		}

		/// <summary>
		/// Only Neutral, Sadness, Happiness and Unknown have a mapping; any other emotion value
		/// makes the constructor throw ArgumentOutOfRangeException.
		/// </summary>
		private SelectedEmotion ConvertEmotionToSelectedEmotion(FaceEmotion faceEmotion)
		{
			switch (faceEmotion)
			{
				case FaceEmotion.Neutral:
					return SelectedEmotion.Neutral;

				case FaceEmotion.Sadness:
					return SelectedEmotion.Negative;

				case FaceEmotion.Happiness:
					return SelectedEmotion.Positive;

				case FaceEmotion.Unknown:
					return SelectedEmotion.Unknown;

				default:
					throw new ArgumentOutOfRangeException(nameof(faceEmotion), faceEmotion, null);
			}
		}

		#region [+] IScrollableListViewItem

		/// <summary>
		/// Returns -1, placing this item first, when obj is not an IScrollableListViewItem.
		/// Otherwise it negates the DateTimeLocal comparison so later events sort first.
		/// </summary>
		public int CompareTo(object obj)
		{
			var item = obj as IScrollableListViewItem;
			if (item == null)
			{
				return -1;
			}

			int result = -1 * DateTimeLocal.CompareTo(item.DateTimeLocal);
			if (result != 0)
			{
				return result;
			}

			// The tie-break compares Id text ordinally and descending, not numerically. For Ids 10
			// and 9, "10" is less than "9", so the row with Id 10 sorts after the row with Id 9.
			return -1 * string.Compare(Id.ToString(), (item as FaceReportRecordVm).Id.ToString(), StringComparison.Ordinal);
		}

		/// <summary>
		/// Matches on DateTime and Id, while CompareTo sorts by DateTimeLocal. Any item that is not
		/// a FaceReportRecordVm is never equal.
		/// </summary>
		public bool Equals(IScrollableListViewItem newScrollableListViewItem)
		{
			var newFaceScrollableListViewItem = newScrollableListViewItem as FaceReportRecordVm;
			return newFaceScrollableListViewItem != null && (DateTime == newFaceScrollableListViewItem.DateTime && Id == newFaceScrollableListViewItem.Id);
		}
		#endregion
	}
}
