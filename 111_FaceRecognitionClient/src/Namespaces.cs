// Namespaces the face client files name (using) whose classes they do not use.
namespace GUISDK.IconSets { }
namespace GUISDK.Controls.ReportExport { }
namespace GUISDK.Resources { }
namespace GUISDK.Controls.DocumentView { }
namespace Gardalor.Forensic.API { }
namespace Gardalor.GUI.ImageProcessing { }
namespace GUISDK.MySqlVsQdb { }
namespace GUISDK.OverlayAdorners { }
namespace GUISDK.Properties { }
namespace GUISDK.MyExtensions { }
namespace Gardalor.HttpDataTransfer { }
namespace Gardalor.NewSdk { }
namespace Gardalor.Server.ForensicEventsDataBase.Helpers { }
namespace FaceRecognition.Common.Server.Requests { }
namespace FaceRecognition.Common.Server.Responses { }
namespace GUISDK.Client.ListViewersHelpers.ListViewerDataProvider { }
namespace Localization.Localizers { }
