// 037's client plug-in registers the field-of-view picture provider as HeatMapPictureProvider: 019's built
// HeatMapsFieldOfViewPictureProvider (same provider id 4784A804, same analyst); 037's FieldOfViewPictureProvider.cs repeats it.
global using HeatMapPictureProvider = HeatMapsFieldOfViewPictureProvider;
