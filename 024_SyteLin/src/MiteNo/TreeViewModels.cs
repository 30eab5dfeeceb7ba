using System;
using GUISDK;

namespace GUISDK.Controls.Trees.ViewModels.RusGuard
{
	/// <summary>
	/// A node of the channel settings' device tree: the header, a gateway, a server or a driver (only drivers carry an Id).
	/// </summary>
	public class NetworkTreeViewModel : TreeViewModel
	{
		public NetworkTreeViewModel(string name) : base(name)
		{
		}

		public NetworkTreeViewModel(string name, bool isDriver, Guid id) : base(name)
		{
			IsDriver = isDriver;
			Id = id;
		}

		public bool IsDriver { get; }

		public Guid Id { get; }
	}

	/// <summary>What a node of the employee groups tree stands for.</summary>
	public enum RusGuardGroupsTreeItemType
	{
		Header,
		Employees,
		EmployeeGroups,
		EmployeeGroup,
	}

	/// <summary>A node of the channel settings' employee groups tree.</summary>
	public class RusGuardGroupsTreeViewModel : TreeViewModel
	{
		public RusGuardGroupsTreeViewModel(string name) : base(name)
		{
		}

		public RusGuardGroupsTreeViewModel(string name, RusGuardGroupsTreeItemType itemType, Guid id) : base(name)
		{
			ItemType = itemType;
			Id = id;
		}

		public RusGuardGroupsTreeItemType ItemType { get; }

		public Guid Id { get; }
	}
}

namespace MiteNo
{
	/// <summary>A node of the channel settings' message type tree: the header, a message type or a subtype.</summary>
	internal class LogMessageTypeTreeViewModel : TreeViewModel
	{
		public LogMessageTypeTreeViewModel(string name) : base(name)
		{
		}

		public LogMessageTypeTreeViewModel(int typeIdentifier, string name, bool isAltColor) : base(name)
		{
			TypeIdentifier = typeIdentifier;
			IsAltColor = isAltColor;
		}

		public int TypeIdentifier { get; }

		/// <summary>Rows alternate their shade.</summary>
		public bool IsAltColor { get; }
	}

	/// <summary>The employee groups tree as the employee filter uses it.</summary>
	internal interface ITreeBuilder : IDisposable
	{
		event EventHandler<GroupSelectionEventArgs> GroupSelectionChanged;

		void BuildTree(System.Collections.Generic.IEnumerable<GroupViewModel> allGroups, EmployeeFilterSettings employeeFilterSettings);

		System.Collections.Generic.IEnumerable<Guid> GetAllowedGroupIds();
	}
}
