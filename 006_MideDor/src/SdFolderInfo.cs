/*
 * Describes one SD card folder by its name, parent, nesting level, date and derived full path.
 */
using System;

internal class SdFolderInfo
{
  public readonly string Name;
  public readonly string ParentPath;
  public readonly string FullPath;
  public readonly int Level;
  public readonly DateTime Date;

  public SdFolderInfo(string name, string parentPath, int level, DateTime date)
  {
    this.Name = name;
    this.ParentPath = parentPath;
    // A root parent gives "/video" rather than "//video"; any other parent is joined with a single
    // slash.
    this.FullPath = parentPath == "/" ? string.Format("/{0}", (object) name) : string.Format("{0}/{1}", (object) parentPath, (object) name);
    this.Level = level;
    this.Date = date;
  }
}
