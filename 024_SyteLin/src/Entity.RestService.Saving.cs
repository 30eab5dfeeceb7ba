using System.Runtime.Serialization;

[DataContract(Name = "MapInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class MapInfo : MapSaveData {

    private DriverFigureInfo[] DriverFiguresField;

    private System.Guid IdField;

    private MapInfo[] ChildMapsField;

    private System.Nullable<System.Guid> ParentIdField;

    [DataMember()]
    public DriverFigureInfo[] DriverFigures {
        get {
            return this.DriverFiguresField;
        }
        set {
            this.DriverFiguresField = value;
        }
    }

    [DataMember()]
    public System.Guid Id {
        get {
            return this.IdField;
        }
        set {
            this.IdField = value;
        }
    }

    [DataMember()]
    public MapInfo[] ChildMaps {
        get {
            return this.ChildMapsField;
        }
        set {
            this.ChildMapsField = value;
        }
    }

    [DataMember()]
    public System.Nullable<System.Guid> ParentId {
        get {
            return this.ParentIdField;
        }
        set {
            this.ParentIdField = value;
        }
    }
}

[System.Runtime.Serialization.KnownTypeAttribute(typeof(MapInfo))]
[DataContract(Name = "MapSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class MapSaveData : object, System.Runtime.Serialization.IExtensibleDataObject {

    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

    private string TitleField;

    private string NameField;

    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }

    [DataMember()]
    public string Title {
        get {
            return this.TitleField;
        }
        set {
            this.TitleField = value;
        }
    }

    [DataMember()]
    public string Name {
        get {
            return this.NameField;
        }
        set {
            this.NameField = value;
        }
    }
}

[DataContract(Name = "DriverFigureInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class DriverFigureInfo : DriverFigureSaveData {

    private string DriverNameField;

    private string CaptionField;

    private System.Guid IdField;

    [DataMember()]
    public string DriverName {
        get {
            return this.DriverNameField;
        }
        set {
            this.DriverNameField = value;
        }
    }

    [DataMember()]
    public string Caption {
        get {
            return this.CaptionField;
        }
        set {
            this.CaptionField = value;
        }
    }

    [DataMember()]
    public System.Guid Id {
        get {
            return this.IdField;
        }
        set {
            this.IdField = value;
        }
    }
}

[System.Runtime.Serialization.KnownTypeAttribute(typeof(DriverFigureInfo))]
[DataContract(Name = "DriverFigureSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class DriverFigureSaveData : object, System.Runtime.Serialization.IExtensibleDataObject {

    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

    private System.Guid FigureIdField;

    private bool IsVisibleField;

    private double XField;

    private double YField;

    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }

    [DataMember()]
    public System.Guid FigureId {
        get {
            return this.FigureIdField;
        }
        set {
            this.FigureIdField = value;
        }
    }

    [DataMember()]
    public bool IsVisible {
        get {
            return this.IsVisibleField;
        }
        set {
            this.IsVisibleField = value;
        }
    }

    [DataMember()]
    public double X {
        get {
            return this.XField;
        }
        set {
            this.XField = value;
        }
    }

    [DataMember()]
    public double Y {
        get {
            return this.YField;
        }
        set {
            this.YField = value;
        }
    }
}

[DataContract(Name = "WorkScheduleSlimInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class WorkScheduleSlimInfo : WorkScheduleSlimSaveData {

    private System.Guid IdField;

    [DataMember()]
    public System.Guid Id {
        get {
            return this.IdField;
        }
        set {
            this.IdField = value;
        }
    }
}

[DataContract(Name = "WorkZoneSlimInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class WorkZoneSlimInfo : WorkZoneSlimSaveData {

    private System.Guid IdField;

    [DataMember()]
    public System.Guid Id {
        get {
            return this.IdField;
        }
        set {
            this.IdField = value;
        }
    }
}

[System.Runtime.Serialization.KnownTypeAttribute(typeof(WorkScheduleSlimInfo))]
[DataContract(Name = "WorkScheduleSlimSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class WorkScheduleSlimSaveData : object, System.Runtime.Serialization.IExtensibleDataObject {

    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

    private string DescriptionField;

    private string NameField;

    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }

    [DataMember()]
    public string Description {
        get {
            return this.DescriptionField;
        }
        set {
            this.DescriptionField = value;
        }
    }

    [DataMember()]
    public string Name {
        get {
            return this.NameField;
        }
        set {
            this.NameField = value;
        }
    }
}

[System.Runtime.Serialization.KnownTypeAttribute(typeof(WorkZoneSlimInfo))]
[DataContract(Name = "WorkZoneSlimSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class WorkZoneSlimSaveData : object, System.Runtime.Serialization.IExtensibleDataObject {

    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

    private string DescriptionField;

    private string NameField;

    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }

    [DataMember()]
    public string Description {
        get {
            return this.DescriptionField;
        }
        set {
            this.DescriptionField = value;
        }
    }

    [DataMember()]
    public string Name {
        get {
            return this.NameField;
        }
        set {
            this.NameField = value;
        }
    }
}

[DataContract(Name = "WorkTimetableSlimInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class WorkTimetableSlimInfo : object, System.Runtime.Serialization.IExtensibleDataObject {

    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

    private System.TimeSpan StartTimeField;

    private System.TimeSpan EndTimeField;

    private System.TimeSpan BreakDurationField;

    private System.DateTime DateField;

    private SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.DayForm DayFormField;

    private DayTypeSlimInfo DayTypeField;

    private System.TimeSpan LateThresholdField;

    private System.TimeSpan EarlyLeaveThresholdField;

    private System.TimeSpan OvertimeStartField;

    private System.TimeSpan OvertimeEndField;

    private bool IsNightShiftField;

    private bool IsFlexibleField;

    private bool IsHolidayField;

    private System.TimeSpan CoreStartField;

    private System.TimeSpan CoreEndField;

    private System.TimeSpan MinimalWorkField;

    private int DayNumberField;

    private System.TimeSpan BreakAllowanceField;

    private System.TimeSpan TotalWorkField;

    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan StartTime {
        get {
            return this.StartTimeField;
        }
        set {
            this.StartTimeField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan EndTime {
        get {
            return this.EndTimeField;
        }
        set {
            this.EndTimeField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan BreakDuration {
        get {
            return this.BreakDurationField;
        }
        set {
            this.BreakDurationField = value;
        }
    }

    [DataMember()]
    public System.DateTime Date {
        get {
            return this.DateField;
        }
        set {
            this.DateField = value;
        }
    }

    [DataMember()]
    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.DayForm DayForm {
        get {
            return this.DayFormField;
        }
        set {
            this.DayFormField = value;
        }
    }

    [DataMember()]
    public DayTypeSlimInfo DayType {
        get {
            return this.DayTypeField;
        }
        set {
            this.DayTypeField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan LateThreshold {
        get {
            return this.LateThresholdField;
        }
        set {
            this.LateThresholdField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan EarlyLeaveThreshold {
        get {
            return this.EarlyLeaveThresholdField;
        }
        set {
            this.EarlyLeaveThresholdField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan OvertimeStart {
        get {
            return this.OvertimeStartField;
        }
        set {
            this.OvertimeStartField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan OvertimeEnd {
        get {
            return this.OvertimeEndField;
        }
        set {
            this.OvertimeEndField = value;
        }
    }

    [DataMember()]
    public bool IsNightShift {
        get {
            return this.IsNightShiftField;
        }
        set {
            this.IsNightShiftField = value;
        }
    }

    [DataMember()]
    public bool IsFlexible {
        get {
            return this.IsFlexibleField;
        }
        set {
            this.IsFlexibleField = value;
        }
    }

    [DataMember()]
    public bool IsHoliday {
        get {
            return this.IsHolidayField;
        }
        set {
            this.IsHolidayField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan CoreStart {
        get {
            return this.CoreStartField;
        }
        set {
            this.CoreStartField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan CoreEnd {
        get {
            return this.CoreEndField;
        }
        set {
            this.CoreEndField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan MinimalWork {
        get {
            return this.MinimalWorkField;
        }
        set {
            this.MinimalWorkField = value;
        }
    }

    [DataMember()]
    public int DayNumber {
        get {
            return this.DayNumberField;
        }
        set {
            this.DayNumberField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan BreakAllowance {
        get {
            return this.BreakAllowanceField;
        }
        set {
            this.BreakAllowanceField = value;
        }
    }

    [DataMember()]
    public System.TimeSpan TotalWork {
        get {
            return this.TotalWorkField;
        }
        set {
            this.TotalWorkField = value;
        }
    }
}

[DataContract(Name = "DayTypeSlimInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class DayTypeSlimInfo : DayTypeSaveData {

    private System.Guid IdField;

    [DataMember()]
    public System.Guid Id {
        get {
            return this.IdField;
        }
        set {
            this.IdField = value;
        }
    }
}

[System.Runtime.Serialization.KnownTypeAttribute(typeof(DayTypeSlimInfo))]
[DataContract(Name = "DayTypeSaveData", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class DayTypeSaveData : object, System.Runtime.Serialization.IExtensibleDataObject {

    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

    private string CodeField;

    private SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.DayMode ModeField;

    private System.Nullable<int> PositionField;

    private bool IsWorkingDayField;

    private string NameField;

    private byte[] IconField;

    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }

    [DataMember()]
    public string Code {
        get {
            return this.CodeField;
        }
        set {
            this.CodeField = value;
        }
    }

    [DataMember()]
    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.DayMode Mode {
        get {
            return this.ModeField;
        }
        set {
            this.ModeField = value;
        }
    }

    [DataMember()]
    public System.Nullable<int> Position {
        get {
            return this.PositionField;
        }
        set {
            this.PositionField = value;
        }
    }

    [DataMember()]
    public bool IsWorkingDay {
        get {
            return this.IsWorkingDayField;
        }
        set {
            this.IsWorkingDayField = value;
        }
    }

    [DataMember()]
    public string Name {
        get {
            return this.NameField;
        }
        set {
            this.NameField = value;
        }
    }

    [DataMember()]
    public byte[] Icon {
        get {
            return this.IconField;
        }
        set {
            this.IconField = value;
        }
    }
}

[DataContract(Name = "WorkZonesAccessPointSlimInfo", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough()]
public class WorkZonesAccessPointSlimInfo : WorkZonesAccessPointBase {

    private AccessPointDriverInfo ZoneField;

    private System.Guid IdField;

    [DataMember()]
    public AccessPointDriverInfo Zone {
        get {
            return this.ZoneField;
        }
        set {
            this.ZoneField = value;
        }
    }

    [DataMember()]
    public System.Guid Id {
        get {
            return this.IdField;
        }
        set {
            this.IdField = value;
        }
    }
}
