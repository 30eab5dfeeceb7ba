/// <summary>
/// An archive whose settings come from the archive config (ArchiveManager2 names it in its base list only; no member of it
/// is called anywhere).
/// </summary>
public interface IArchiveConfigurable
{
}
