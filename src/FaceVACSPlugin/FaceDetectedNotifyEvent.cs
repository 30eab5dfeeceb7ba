/*
 * Defines the face event that carries one identification or training result: who was matched, the
 * face rectangle and both eye positions. The constructor copies its arguments into flat fields and
 * builds Comment from the non-empty name parts. The four name strings and AdditionalInfo are kept
 * as char arrays behind string properties, each field tagged with its own index from 0 to 17.
 * FaceInfoVisualizer reads these events and multiplies FaceLeft, FaceTop, FaceWidth and FaceHeight
 * by the frame's pixel size, so they are fractions of the frame.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;
using System.Windows;

namespace FaceVACSPlugin
{
	/// <summary>
	/// Базовый класс операции распознавания
	/// </summary>
	[EventLocalizedName("FaceRecognitionPlugin.EventMainName")]
	[Guid("E019878B-B965-4E21-950B-45ED99F7369E")]
	[EventSaveable(EventSaveMode.Forbidden, "FaceVACSIdentified", EventGenerationFrequency.Rare)]
	[EventIsUsedInHttpApi]
	[Serializable]
	public class FaceDetectedNotifyEvent : RawEvent
	{
		/// <summary>
		/// AdditionalInfo is not a parameter, so it stays null after construction and its getter
		/// returns an empty string.
		/// </summary>
		public FaceDetectedNotifyEvent(DateTime timestamp, Guid faceId, bool isIdent, int userId, string lastName, string firstName, string patronymic, string groups, Rect faceLocation, EyesInfo eyeInfo)
		{
			this.EventTime = timestamp;
			this.FaceId = faceId;
			this.UserId = userId;
			this.LastName = lastName;
			this.FirstName = firstName;
			this.Patronymic = patronymic;
			this.Groups = groups;
			this.IsIdentified = isIdent;
			// The Rect is split into four doubles so each coordinate is a separate tagged field.
			this.FaceLeft = faceLocation.X;
			this.FaceTop = faceLocation.Y;
			this.FaceWidth = faceLocation.Width;
			this.FaceHeight = faceLocation.Height;
			// The six eye values are copied one by one from EyesInfo.
			this.EyeFirstX = eyeInfo.FirstX;
			this.EyeFirstY = eyeInfo.FirstY;
			this.EyeFirstConfidence = eyeInfo.FirstConfidence;
			this.EyeSecondX = eyeInfo.SecondX;
			this.EyeSecondY = eyeInfo.SecondY;
			this.EyeSecondConfidence = eyeInfo.SecondConfidence;


			// Comment joins the non-empty parts in the order last name, first name, patronymic,
			// with single spaces. For example, last name "A", an empty first name and patronymic
			// "C" give "A C". If all three are null or empty, this constructor leaves Comment
			// unset.
			if (!String.IsNullOrEmpty(lastName))
			{
				this.Comment = lastName;
			}

			if (!String.IsNullOrEmpty(firstName))
			{
				// The check keeps a leading space off Comment when the last name was empty.
				if (String.IsNullOrEmpty(this.Comment))
				{
					this.Comment = firstName;
				}else
				{
					this.Comment += " " + firstName;
				}
			}

			if (!String.IsNullOrEmpty(patronymic))
			{
				if (String.IsNullOrEmpty(this.Comment))
				{
					this.Comment = patronymic;
				}else
				{
					this.Comment += " " + patronymic;
				}
			}
		}

		/// <summary>
		/// Image ID.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(0)]
		public Guid FaceId;

		/// <summary>
		/// Опознан или тренировочный.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(1)]
		[EventFieldLocalizedName("FaceRecognitionPlugin.IsIdentified")]
		[EventFieldIsUsedInHttpApi]
		public bool IsIdentified;

		/// <summary>
		/// ID элемента БД.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(2)]
		[EventFieldLocalizedName("FaceRecognitionPlugin.UserId")]
		[EventFieldIsUsedInHttpApi]
		public int UserId;

		/// <summary>
		/// Фамилия в кодировке Unicode.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(3, true)]
		[EventFieldLocalizedName("FaceRecognitionPlugin.lastName")]
		[EventFieldIsUsedInHttpApi]
		char[] lastName;

		/// <summary>
		/// new String on a null char array returns an empty string. A null set here therefore reads
		/// back as "", never null, and each read builds a new string.
		/// </summary>
		public string LastName
		{
			get
			{
				return new String(lastName);
			}
			set
			{
				// Null is stored as a null array and not as an empty one. Both read back as "".
				if (value != null)
					lastName = value.ToCharArray();
				else
					lastName = null;
			}
		}

		/// <summary>
		/// Имя в кодировке Unicode.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(4, true)]
		[EventFieldLocalizedName("FaceRecognitionPlugin.firstName")]
		[EventFieldIsUsedInHttpApi]
		char[] firstName;

		public string FirstName
		{
			get
			{
				return new String(firstName);
			}
			set
			{
				if (value != null)
					firstName = value.ToCharArray();
				else
					firstName = null;
			}
		}

		/// <summary>
		/// Отчество в кодировке Unicode.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(5, true)]
		[EventFieldLocalizedName("FaceRecognitionPlugin.patronymic")]
		[EventFieldIsUsedInHttpApi]
		char[] patronymic;

		public string Patronymic
		{
			get
			{
				return new String(patronymic);
			}
			set
			{
				if (value != null)
					patronymic = value.ToCharArray();
				else
					patronymic = null;
			}
		}

		/// <summary>
		/// Группы в кодировке Unicode.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(6, true)]
		[EventFieldLocalizedName("FaceRecognitionPlugin.groups")]
		[EventFieldIsUsedInHttpApi]
		char[] groups;

		/// <summary>
		/// Groups is one string. This class does not split it into separate groups.
		/// </summary>
		public string Groups
		{
			get
			{
				return new String(groups);
			}
			set
			{

				if (value != null)
					groups = value.ToCharArray();
				else
					groups = null;
			}
		}

		/// <summary>
		/// Доп. информация Unicode.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(7, true)]
		[EventFieldLocalizedName("FaceRecognitionPlugin.additionalInfo")]
		[EventFieldIsUsedInHttpApi]
		char[] additionalInfo;

		public string AdditionalInfo
		{
			get
			{
				return new String(additionalInfo);
			}
			set
			{
				if (value != null)
					additionalInfo = value.ToCharArray();
				else
					additionalInfo = null;
			}
		}


		/// <summary>
		/// Область интереса.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(8)]
		public double FaceLeft;

		/// <summary>
		/// Область интереса.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(9)]
		public double FaceTop;

		/// <summary>
		/// Область интереса.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(10)]
		public double FaceWidth;

		/// <summary>
		/// Область интереса.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(11)]
		public double FaceHeight;

		/// <summary>
		/// X первого глаза.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(12)]
		public double EyeFirstX;

		/// <summary>
		/// Y первого глаза.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(13)]
		public double EyeFirstY;

		/// <summary>
		/// Достоверность первого глаза.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(14)]
		public double EyeFirstConfidence;

		/// <summary>
		/// X второго глаза.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(15)]
		public double EyeSecondX;

		/// <summary>
		/// Y второго глаза.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(16)]
		public double EyeSecondY;

		/// <summary>
		/// Достоверность второго глаза.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(17)]
		public double EyeSecondConfidence;
	}
}
