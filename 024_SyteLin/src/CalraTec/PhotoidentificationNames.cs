// The network client's and its contract's PhotoidentificationPersonalData is SyteLin's photo identification one.
global using PhotoidentificationPersonalData = SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.PhotoidentificationPersonalData;
