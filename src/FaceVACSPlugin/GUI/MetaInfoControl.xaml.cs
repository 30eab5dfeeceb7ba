/*
 * Edits one person's metadata, bound through DataContext. Setting a DBPerson checks that person's
 * groups, shows a portrait and enables editing, while null clears and disables the control. Apply
 * writes the checked groups back into the person before raising ApplyHandler, and bSetFace
 * replaces the face patterns through a configurator dialog. Group management compares the dialog
 * result with the client's group list and sends add, update and remove commands under a wait
 * dialog. It mirrors each successful step into DBClient, then rebuilds the checklist and raises
 * GroupsChangedHandler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FaceVACSPlugin.Database;
using Localization;

namespace FaceVACSPlugin.GUI
{
	/// <summary>
	/// Interaction logic for MetaInfoControl.xaml
	/// </summary>
	public partial class MetaInfoControl : UserControl, IUpdateable
	{
		#region Private members

		private DBPerson person;
		/// <summary>
		/// Backing list for the groups combo. Each item pairs a DBGroup with its checked state.
		/// </summary>
		private ComboWithCheckBoxesItems<GroupItem> gbItems = new ComboWithCheckBoxesItems<GroupItem>();
		private bool isModifyModeOn;

		#endregion Private members
		#region Public members

		public event EventHandler ApplyHandler;
		public event EventHandler GroupsChangedHandler;
		/// <summary>
		/// The setter switches the face button, the name panel, the additional panel and Apply
		/// together with the flag.
		/// </summary>
		public bool IsModifyModeOn
		{
			get { return isModifyModeOn; }
			set
			{
				bSetFace.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				spLNPI.IsEnabled = value;
				spAdditional.IsEnabled = value;
				bApply.IsEnabled = value;
				isModifyModeOn = value;
			}
		}

		#endregion Public members
		#region Ctors

		public MetaInfoControl()
		{
			this.InitializeComponent();
			this.IsModifyModeOn = false;
			cbGroups.ItemsSource = gbItems;
		}

		#endregion // Ctors
		#region Private methods

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			person = e.NewValue as DBPerson;
			// With no person bound, every check is cleared and a placeholder photo is shown, so
			// nothing from the previous person stays visible.
			if (person == null)
			{
				this.IsModifyModeOn = false;
				foreach (GroupItem gi in gbItems)
					gi.IsSelected = false;
				cbGroups.SetText();
				imgFace.Source = GUICommon.NoPhotoImage.GetDecompressedImage();
				return;
			}

			// Checks follow the person's group ids. Ids that match no loaded group are simply not
			// shown.
			foreach (GroupItem gi in gbItems)
				gi.IsSelected = person.GroupsIds.Contains(gi.Group.Id);
			cbGroups.SetText();
			// A person without face patterns gets the placeholder instead of a portrait.
			if (person.FacePatterns.Array.Count == 0)
				imgFace.Source = GUICommon.NoPhotoImage.GetDecompressedImage();
			else
				imgFace.Source = person.FacePatterns.GetPortrait().GetDecompressedImage();
			this.IsModifyModeOn = true;
		}

		private void bApply_Click(object sender, RoutedEventArgs e)
		{
			// Rebuilds the id list from the checks, so with nothing checked the person belongs to
			// no groups. This method changes only the in-memory person and sends nothing to the
			// database itself.
			person.GroupsIds.Clear();
			foreach (GroupItem gi in gbItems)
			{
				if (gi.IsSelected)
					person.GroupsIds.Add(gi.Group.Id);
			}
			if (ApplyHandler != null)
				ApplyHandler(sender, e);
		}

		#endregion // Private methods
		#region IUpdateable implementation

		public void Update()
		{
			// The list is rebuilt from scratch. Checks for the bound person come from its
			// GroupsIds, so check changes that were not applied are discarded.
			gbItems.Clear();
			List<DBGroup> groups = DBClient.GetGroups();
			if (person == null)
			{
				foreach (DBGroup group in groups)
					gbItems.Add(new GroupItem(group, false));
			}
			else
			{
				foreach (DBGroup group in groups)
					gbItems.Add(new GroupItem(group, person.GroupsIds.Contains(group.Id)));
			}
		}

		#endregion // IUpdateable implementation

		private void GroupManage_Click(object sender, RoutedEventArgs e)
		{
			GroupManagement gm = new GroupManagement();
			gm.Initialize(DBClient.GetGroups());
			if (gm.ShowDialog() == true && gm.Result != null)
			{
				List<DBGroup> oldGroups = DBClient.GetGroups();
				List<DBGroup> newGroups = gm.Result;
				List<DBGroup> toAdd = new List<DBGroup>();
				List<Guid> toDel = new List<Guid>();
				List<DBGroup> toUpdate = new List<DBGroup>();

				foreach (DBGroup g in newGroups)
				{
					// IndexOf and Contains rely on DBGroup equality. Groups present in both lists
					// are then compared by name, color and alarm flag. Example: old {A, B} and new
					// {A', C}, with A' a renamed A, gives toAdd {C}, toUpdate {A'} and toDel
					// {B.Id}.
					int ind = oldGroups.IndexOf(g);
					if (ind == -1)
					{
						toAdd.Add(g);
						continue;
					}
					if (g.Name != oldGroups[ind].Name || g.GetNativeColor() != oldGroups[ind].GetNativeColor() || g.IsAlarm != oldGroups[ind].IsAlarm)
						toUpdate.Add(g);
				}
				foreach (DBGroup g in oldGroups)
				{
					if (!newGroups.Contains(g))
						toDel.Add(g.Id);
				}

				// When nothing changed, neither the wait dialog nor the error box appears.
				if (toDel.Count + toAdd.Count + toUpdate.Count == 0)
					return;

				bool opResult = false;

				WaitDialog waitDialog = new WaitDialog { Owner = IdentMenuItem.Instance.MainWindow };
				waitDialog.Initialize(
					delegate
					{
						// Steps run in the order add, update, delete. A null or failed result
						// returns early and skips the later steps, leaving opResult false so the
						// server error is shown. Steps already completed stay applied.
						if (toAdd.Count != 0)
						{
							DBCommandResult res = DBCommandProcessor.Process(new AddGroupsCmd(toAdd));
							if (res == null || !res.IsOK)
								return;
							foreach (DBGroup group in toAdd)
								DBClient.AddGroup(group);
						}
						if (toUpdate.Count != 0)
						{
							DBCommandResult res = DBCommandProcessor.Process(new UpdateGroupsCmd(toUpdate));
							if (res == null || !res.IsOK)
								return;
							foreach (DBGroup group in toUpdate)
							{
								// Changes are copied onto the client's existing group object
								// rather than replacing it.
								DBGroup newGroup = DBClient.GetGroup(group.Id);
								newGroup.Name = group.Name;
								newGroup.IsAlarm = group.IsAlarm;
								newGroup.SetColor(group.GetNativeColor());
							}
						}
						if (toDel.Count != 0)
						{
							DBCommandResult res = DBCommandProcessor.Process(new RemoveGroupsCmd(toDel));
							if (res == null || !res.IsOK)
								return;
							foreach (Guid id in toDel)
								DBClient.RemoveGroup(id);
						}

						// The checklist refresh and the notification are posted to the dispatcher,
						// and only when every step succeeded.
						Application.Current.Dispatcher.BeginInvoke((Action)delegate
						{
							this.Update();
							if (this.GroupsChangedHandler != null)
								this.GroupsChangedHandler(null, null);
						}, Gardalor.SDKCommon.DefaultPluginDispatcherPriority);
						opResult = true;
					}
				);
				waitDialog.ShowDialog();
				if (!opResult)
					ErrorBoxes.ServerFail();
			}
		}

		private void bSetFace_Click(object sender, RoutedEventArgs e)
		{
			FacePatternsConfigurator fpc = new FacePatternsConfigurator();
			// With no existing patterns, the configurator opens without being initialized.
			if (person.FacePatterns.Array.Count != 0)
				fpc.Initialize(person.FacePatterns);
			if (fpc.ShowDialog() == true)
			{
				// A null result is not stored; the person's patterns and the preview are left as they were.
				if (fpc.Result != null)
				{
					person.FacePatterns = fpc.Result;
					imgFace.Source = fpc.Result.GetPortrait().GetDecompressedImage();
				}
			}
		}
	}
}
