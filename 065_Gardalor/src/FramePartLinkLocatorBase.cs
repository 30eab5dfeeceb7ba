/// <summary>
/// The base of the locators that find where a found frame part's link goes in a search result's list
/// (FramePartLinkLocator by time within its group, FrameLinkSorter by colour distance); it holds nothing of its own.
/// </summary>
public abstract class FramePartLinkLocatorBase
{
}
