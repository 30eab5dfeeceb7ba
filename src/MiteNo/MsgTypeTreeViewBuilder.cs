/*
 * Builds a two-level tree of log message types and their subtypes under one all-messages header,
 * restores the check state from MsgTypeFilterSettings and reads it back as type and subtype
 * identifier lists. BuildTree must run first, since both getters dereference _header. The
 * _isAltColor flag is shared across the whole build and flips after every type and subtype node,
 * giving subtype rows an alternating colour flag while type rows always get false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GUISDK;
using static Localization.Strings.Plugins.Integration.RusGuard.Settings;
using CalraTec;

namespace MiteNo
{
	internal class MsgTypeTreeViewBuilder
	{
		private readonly TreeViewModel _root;
		/// <summary>
		/// Starts false; with two types holding two and one subtypes, the subtypes receive true,
		/// false, false.
		/// </summary>
		private bool _isAltColor;
		private LogMessageTypeTreeViewModel _header;

		public MsgTypeTreeViewBuilder(TreeViewModel root)
		{
			_root = root;
		}

		public void BuildTree(IEnumerable<LogMessageTypeSlimInfo> logMessageTypeSlimInfos,
			IEnumerable<LogMessageSubtypeSlimInfo> logMessageSubtypeSlimInfos,
			MsgTypeFilterSettings msgTypeFilterSettings)
		{
			var headerName = ChannelSettingsTab.AllowAllMessages;
			_header = new LogMessageTypeTreeViewModel(headerName);
			_root.Children.Add(_header);
			_header.IsExpanded = true;
			// Listed once because AddSubTypeItems filters it again for every type.
			var subTypesList = logMessageSubtypeSlimInfos.ToList();

			foreach (var typeSlimInfo in logMessageTypeSlimInfos)
			{
				var type = new LogMessageTypeTreeViewModel((int)typeSlimInfo.LogMesssageType, typeSlimInfo.Name, false);
				_header.Children.Add(type);
				_isAltColor = !_isAltColor;

				AddSubTypeItems(subTypesList, typeSlimInfo, type);
			}

			SetSelectedItems(msgTypeFilterSettings);
		}

		public bool AreAllTypesAllowed
		{
			// Before BuildTree the header is null and this yields false instead of throwing.
			get { return _header?.IsChecked == true; }
		}

		public IEnumerable<int> GetAllowedTypeIdentifiers()
		{
			var result = new List<int>();
			foreach (LogMessageTypeTreeViewModel child in _header.Children)
			{
				if (child.IsChecked == true)
				{
					result.Add(child.TypeIdentifier);
				}
			}
			return result;
		}

		public IEnumerable<int> GetAllowedSubTypeIdentifiers()
		{
			var result = new List<int>();
			foreach (TreeViewModel child in _header.Children)
			{
				foreach (LogMessageTypeTreeViewModel child2 in child.Children)
				{
					if (child2.IsChecked == true)
					{
						result.Add(child2.TypeIdentifier);
					}
				}
			}
			return result;
		}

		private void SetSelectedItems(MsgTypeFilterSettings msgTypeFilterSettings)
		{
			// AllowAllEvents only checks the header; the type and subtype lists are then not
			// consulted.
			if (msgTypeFilterSettings.AllowAllEvents)
			{
				_header.IsChecked = true;
			}
			else
			{
				if (msgTypeFilterSettings.AllowedLogMsgTypes.Any() ||
				    msgTypeFilterSettings.AllowedMsgSubTypes.Any())
				{
					SetSelectedTypesAndSubTypes(msgTypeFilterSettings);
				}
			}
		}

		private void SetSelectedTypesAndSubTypes(MsgTypeFilterSettings msgTypeFilterSettings)
		{
			foreach (var child in _header.Children)
			{
				var typeChild = (LogMessageTypeTreeViewModel)child;
				// A listed type is checked whole and its subtypes are skipped; otherwise each
				// subtype is matched alone. With types {3} and subtypes {7}, type 3 is checked and
				// a subtype 7 under another type is checked too.
				if (msgTypeFilterSettings.AllowedLogMsgTypes.Contains(typeChild.TypeIdentifier))
				{
					typeChild.IsChecked = true;
				}
				else
				{
					foreach (LogMessageTypeTreeViewModel child2 in child.Children)
					{
						if (msgTypeFilterSettings.AllowedMsgSubTypes.Contains(child2.TypeIdentifier))
						{
							child2.IsChecked = true;
						}
					}
				}
			}
		}

		private void AddSubTypeItems(IEnumerable<LogMessageSubtypeSlimInfo> subTypesList,
			LogMessageTypeSlimInfo typeSlimInfo, TreeViewModel messageTypeVm)
		{
			// Subtypes are matched to their type by LogMesssageType; a subtype whose type is not
			// passed to BuildTree never appears.
			var filteredSubTypes = subTypesList.Where(subtype => subtype.LogMesssageType == typeSlimInfo.LogMesssageType);

			foreach (var subTypeSlimInfo in filteredSubTypes)
			{
				var messageSubType = new LogMessageTypeTreeViewModel((int)subTypeSlimInfo.LogMessageSubtype, subTypeSlimInfo.Name, _isAltColor);
				messageTypeVm.Children.Add(messageSubType);

				_isAltColor = !_isAltColor;
			}
		}
	}
}
