// The network client's and its contract's entities that are SyteLin's own.
global using PhotoidentificationPersonalData = SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.PhotoidentificationPersonalData;
global using AcsBoxAccessLevelSlimInfo = SyteLin.BeltaNo.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelSlimInfo;
global using IncidentTypeInfo = SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries.IncidentTypeInfo;
global using DaySchedule = SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule;
