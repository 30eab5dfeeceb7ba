/*
 * Exposes one localized text as a static property whose getter looks up its dotted key through the
 * shared LocalizationManager instance.
 */
using System.Resources;

namespace Localization.Strings
{
	using System.Resources;
    
    public static class EventTree
	{
		/// <summary>
		/// Видеостена
		/// </summary>
		public static string Videowall {
			// Nothing is cached here, so each read calls Translate again with the same key.
			get{return LocalizationManager.Instance.Translate("EventTree.Videowall");}
		}

    }
}
