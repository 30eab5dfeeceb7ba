using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification;

[DataContract(Name = "CellContentFotoIdentificationSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification")]
[KnownType(typeof(CellContentFotoIdentificationInfo))]
[DebuggerStepThrough]
[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
public class CellContentFotoIdentificationSaveData : IExtensibleDataObject
{
	private ExtensionDataObject extensionData;
	private Guid? photoId;
	private int? matchScore;
	private int? minScore;
	private int? maxScore;
	private int? timeout;
	private bool showName;
	private bool showPhoto;
	private bool showDate;
	private bool showStatus;
	private Guid? visitorId;
	private bool allowManual;
	private bool autoCapture;
	private bool enableSound;
	private ShowPreviousVisitorMode previousVisitorMode;

	public ExtensionDataObject ExtensionData
	{
		get { return extensionData; }
		set { extensionData = value; }
	}

	[DataMember]
	public Guid? PhotoId
	{
		get { return photoId; }
		set { photoId = value; }
	}

	[DataMember]
	public int? MatchScore
	{
		get { return matchScore; }
		set { matchScore = value; }
	}

	[DataMember]
	public int? MinScore
	{
		get { return minScore; }
		set { minScore = value; }
	}

	[DataMember]
	public int? MaxScore
	{
		get { return maxScore; }
		set { maxScore = value; }
	}

	[DataMember]
	public int? Timeout
	{
		get { return timeout; }
		set { timeout = value; }
	}

	[DataMember]
	public bool ShowName
	{
		get { return showName; }
		set { showName = value; }
	}

	[DataMember]
	public bool ShowPhoto
	{
		get { return showPhoto; }
		set { showPhoto = value; }
	}

	[DataMember]
	public bool ShowDate
	{
		get { return showDate; }
		set { showDate = value; }
	}

	[DataMember]
	public bool ShowStatus
	{
		get { return showStatus; }
		set { showStatus = value; }
	}

	[DataMember]
	public Guid? VisitorId
	{
		get { return visitorId; }
		set { visitorId = value; }
	}

	[DataMember]
	public bool AllowManual
	{
		get { return allowManual; }
		set { allowManual = value; }
	}

	[DataMember]
	public bool AutoCapture
	{
		get { return autoCapture; }
		set { autoCapture = value; }
	}

	[DataMember]
	public bool EnableSound
	{
		get { return enableSound; }
		set { enableSound = value; }
	}

	[DataMember]
	public ShowPreviousVisitorMode PreviousVisitorMode
	{
		get { return previousVisitorMode; }
		set { previousVisitorMode = value; }
	}
}
