namespace MideDor.DevCon.Panasonic.Models.SD
{
  /// <summary>
  /// What an FTP LIST of the camera's SD card is filtered to: folders ("&lt;DIR&gt;" lines) or files.
  /// </summary>
  public enum DirectoryContentType
  {
    Directory,
    File
  }
}
