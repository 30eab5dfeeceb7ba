/*
 * Describes one detected face in a serializable RawEvent: identity and name fields, the face
 * rectangle, a binary index, similarity, age, gender, emotion, image bytes and flags for covered
 * or rotated faces. The name fields are kept as char arrays behind string properties. Each field's
 * EventFieldSaveableOrScenariesUsable attribute carries a distinct number, and these run from 0 to
 * 21 in declaration order with no gaps. The main constructor fills every field from one detection
 * and builds the inherited Comment from the name parts. A second constructor copies only the time
 * and rectangle from a FaceHighTemperatureAlarm, and GetAttachments passes a subset of the fields
 * on.
 */
namespace FaceRecognition.Events
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Windows;
    using Gardalor.RealTimeFrameProviding;
    using Common;


    [GardalorSerializable]
    [EventSaveable(EventSaveMode.ByVideoMotion, "FaceIdentified")]
    [EventIsUsedInOnvif("tns1:VideoAnalytics/FaceDetected", "apkbg:Analytics/FaceDetected")]
    [EventLocalizedName("FaceRecognitionPlugin.EventMainName")]
    [EventIsUsedInHttpApi]
    [Guid("427F1CC3-2C2F-4F50-8865-56AE99C3610D")]
    [Serializable]
    public class FaceDetectedNotifyEvent : RawEvent
    {
        /// <summary>
        /// Copied from the detection. The FaceHighTemperatureAlarm constructor leaves it as
        /// Guid.Empty, and GetAttachments then passes that empty value on.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(0)]
        public Guid FaceId;

        [EventFieldIsUsedInOnvif]
        [EventFieldLocalizedName("FaceRecognitionPlugin.IsIdentified")]
        [EventFieldSaveableOrScenariesUsable(1)]
        [EventFieldIsUsedInHttpApi]
        public bool IsIdentified;

        /// <summary>
        /// Backing array for LastName. It is null when null was passed in or when the
        /// FaceHighTemperatureAlarm constructor was used, and the getter then yields an empty
        /// string.
        /// </summary>
        [EventFieldLocalizedName("FaceRecognitionPlugin.lastName")]
        [EventFieldSaveableOrScenariesUsable(2, true)]
        [EventFieldIsUsedInOnvif]
        [EventFieldIsUsedInHttpApi]
        char[] lastName;

        [EventFieldIsUsedInOnvif]
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(3, true)]
        [EventFieldLocalizedName("FaceRecognitionPlugin.firstName")]
        char[] firstName;

        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("FaceRecognitionPlugin.patronymic")]
        [EventFieldSaveableOrScenariesUsable(4, true)]
        char[] patronymic;

        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("FaceRecognitionPlugin.groups")]
        [EventFieldSaveableOrScenariesUsable(5, true)]
        char[] groups;

        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("FaceRecognitionPlugin.additionalInfo")]
        [EventFieldSaveableOrScenariesUsable(6, true)]
        char[] additionalInfo;

        [EventFieldSaveableOrScenariesUsable(7)]
        [EventFieldIsUsedInHttpApi("Left")]
        public double FaceLeft;

        [EventFieldSaveableOrScenariesUsable(8)]
        [EventFieldIsUsedInHttpApi("Top")]
        public double FaceTop;

        [EventFieldIsUsedInHttpApi("Width")]
        [EventFieldSaveableOrScenariesUsable(9)]
        public double FaceWidth;

        [EventFieldSaveableOrScenariesUsable(10)]
        [EventFieldIsUsedInHttpApi("Height")]
        public double FaceHeight;

        /// <summary>
        /// Holds the caller's array itself, so changes to that array later show in the event.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(11)]
        public byte[] BinaryIndex;

        /// <summary>
        /// This field and the other OptionalField fields below can be missing from serialized data.
        /// When they are, they deserialize as 0, false or null.
        /// </summary>
        [EventFieldIsUsedInHttpApi]
        [OptionalField]
        [EventFieldSaveableOrScenariesUsable(12)]
        public double Similarity;

        [OptionalField]
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(13)]
        public int Age;

        /// <summary>
        /// Holds the FaceGender value cast to int; cast it back to FaceGender to read it.
        /// </summary>
        [EventFieldIsUsedInHttpApi]
        [OptionalField]
        [EventFieldSaveableOrScenariesUsable(14)]
        public int Gender;

        [OptionalField]
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(15)]
        public string ExternalId;

        [OptionalField]
        [EventFieldSaveableOrScenariesUsable(16)]
        [EventFieldIsUsedInHttpApi]
        public double TemperatureDegreesCelsius;

        [EventFieldSaveableOrScenariesUsable(17)]
        [OptionalField]
        [EventFieldIsUsedInHttpApi]
        [EventFieldIsOptionalForReading]
        public byte[] ImageBytes;

        /// <summary>
        /// Holds the FaceEmotion value as an int, and the attribute names FaceEmotion as the enum
        /// that describes the number.
        /// </summary>
        [OptionalField]
        [EventFieldIsUsedInHttpApi]
        [EventEnumDescriptionForIntField(typeof(FaceEmotion))]
        [EventFieldLocalizedName("FaceRecognitionPlugin.Emotion")]
        [EventFieldSaveableOrScenariesUsable(18)]
        public int Emotion;

        [EventFieldSaveableOrScenariesUsable(19)]
        [OptionalField]
        [EventFieldIsUsedInHttpApi]
        public double EmotionConfidence;

        [EventFieldIsUsedInHttpApi]
        [OptionalField]
        [EventFieldLocalizedName("FaceRecognitionPlugin.FaceCovered")]
        [EventFieldSaveableOrScenariesUsable(20)]
        public bool IsFaceCovered;

        [OptionalField]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("FaceRecognitionPlugin.FaceRotated")]
        [EventFieldSaveableOrScenariesUsable(21)]
        public bool IsRotated;

        /// <summary>
        /// The setter turns a null string into a null array, not an empty one. The getter builds a
        /// new string on every call, and new string on a null char array gives an empty string, so
        /// this property never returns null. The other four name properties work the same way.
        /// </summary>
        public string LastName
        {
            set => lastName = value?.ToCharArray();
            get => new string(lastName);
        }

        public string FirstName
        {
            set => firstName = value?.ToCharArray();
            get => new string(firstName);
        }

        public string Patronymic
        {
            set => patronymic = value?.ToCharArray();
            get => new string(patronymic);
        }

        public string Groups
        {
            set => groups = value?.ToCharArray();
            get => new string(groups);
        }

        public string AdditionalInfo
        {
            set => additionalInfo = value?.ToCharArray();
            get => new string(additionalInfo);
        }

        /// <summary>
        /// A property, unlike the public fields, so it uses the property form of the HTTP API
        /// attribute and has no numbered attribute.
        /// </summary>
        [EventPropertyIsUsedInHttpApiAttribute]
        public Guid TrajectoryId { get; set; }

        /// <summary>
        /// Splits faceLocation into four doubles and stores gender and emotion as ints. All the
        /// other values are assigned directly as given.
        /// </summary>
        public FaceDetectedNotifyEvent(DateTime timestamp,
                                       Guid faceId,
                                       string externalId,
                                       bool isIdent,
                                       string lastName,
                                       string firstName,
                                       string patronymic,
                                       string groups,
                                       string additionalInfo,
                                       Rect faceLocation,
                                       byte[] faceIndex,
                                       double similarity,
                                       int age,
                                       FaceGender gender,
                                       byte[] imageBytes,
                                       FaceEmotion emotion,
                                       double emoConf,
                                       Guid trajectoryId,
                                       bool isFaceCovered,
                                       bool isRotated)
        {
            EventTime = timestamp;
            FaceId = faceId;
            ExternalId = externalId;
            LastName = lastName;
            FirstName = firstName;
            Patronymic = patronymic;
            Groups = groups;
            AdditionalInfo = additionalInfo;
            TrajectoryId = trajectoryId;
            IsIdentified = isIdent;
            // Rect X and Y become left and top, so FaceLeft plus FaceWidth is the right edge.
            FaceLeft = faceLocation.X;
            FaceTop = faceLocation.Y;
            FaceWidth = faceLocation.Width;
            FaceHeight = faceLocation.Height;
            BinaryIndex = faceIndex;
            Similarity = similarity;
            Age = age;
            Gender = (int)gender;
            ImageBytes = imageBytes;
            Emotion = (int)emotion;
            EmotionConfidence = emoConf;
            IsFaceCovered = isFaceCovered;
            IsRotated = isRotated;

            // Comment joins the non-empty name parts with single spaces, in the order last, first,
            // patronymic. For example, "A", an empty first name and "C" give "A C". Null or empty
            // parts are skipped, and Comment is not assigned at all when all three are empty.
            if (!string.IsNullOrEmpty(lastName))
                Comment = lastName;

            if (!string.IsNullOrEmpty(firstName))
            {
                // The check is made on Comment, not on lastName, so a first name with no last name
                // starts the text without a leading space.
                if (string.IsNullOrEmpty(Comment))
                    Comment = firstName;
                else
                    Comment += " " + firstName;
            }

            if (!string.IsNullOrEmpty(patronymic))
            {
                if (string.IsNullOrEmpty(Comment))
                    Comment = patronymic;
                else
                    Comment += " " + patronymic;
            }

            ImageBytes = imageBytes;
        }

        /// <summary>
        /// Copies only EventTime and the rectangle. FaceId, the index, the image and the other
        /// numbers keep their default values, Comment is not set, and the name getters return empty
        /// strings.
        /// </summary>
        public FaceDetectedNotifyEvent(FaceHighTemperatureAlarm faceHighTemperatureAlarmEvent)
        {
            EventTime = faceHighTemperatureAlarmEvent.EventTime;
            FaceLeft = faceHighTemperatureAlarmEvent.FaceLeft;
            FaceTop = faceHighTemperatureAlarmEvent.FaceTop;
            FaceWidth = faceHighTemperatureAlarmEvent.FaceWidth;
            FaceHeight = faceHighTemperatureAlarmEvent.FaceHeight;
        }

        /// <summary>
        /// The attachments constructor takes width and height before left and top, so keep this
        /// argument order if you change it.
        /// </summary>
        public override object GetAttachments() =>
            new Gardalor.Analysis.FaceRecognition.FaceDetectedNotifyEventAttachments(FaceId, FaceWidth, FaceHeight, FaceLeft, FaceTop, Similarity);
    }
}
