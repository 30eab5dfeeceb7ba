// The network client's and its contract's entities that are SyteLin's own.
global using PhotoidentificationPersonalData = SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.PhotoidentificationPersonalData;
global using AcsBoxAccessLevelSlimInfo = SyteLin.BeltaNo.DAL.Entities.Entity.ACS.BoxAccessLevel.AcsBoxAccessLevelSlimInfo;
global using IncidentTypeInfo = SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries.IncidentTypeInfo;
global using DaySchedule = SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule;
global using MELREMEX_IIDK_SlimInfo = MelremexIidkSlimInfo;
global using SlaveInfo = SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_Slave_SlimInfo;
global using VariableInfo = SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.VariableInfo;
