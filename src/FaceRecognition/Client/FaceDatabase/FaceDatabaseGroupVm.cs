/*
 * View model for one face group in the database editor. It copies the name, id, external id, alarm
 * flag and color from a FaceGroup and tracks edits in IsModified. It exposes a delete command and
 * a single context-menu item, and both raise GroupDeleting with this instance. The actual removal
 * is left to whatever subscribes to that event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media;
using Gardalor.GUI;
using FaceRecognition.Client.Common;
using FaceRecognition.Common;
using GUISDK;
using GUISDK.Helpers;
using ContextMenuItem = GUISDK.ContextMenuItem;
using RelayCommand = GUISDK.Controls.RelayCommand;

namespace FaceRecognition.Client.FaceDatabase
{
    internal class FaceDatabaseGroupVm: BaseViewModel
    {
        private int _color;

        public FaceDatabaseGroupVm(FaceGroup faceGroup)
        {
            Group = faceGroup;
            Name = faceGroup.Name;
            Id = faceGroup.Id;
            ExternalId = faceGroup.ExternalId;
            IsAlarm = faceGroup.Intercept;
            Color = faceGroup.Color;
            // The setters above can flag IsModified while initial values are copied in (for
            // example, a Color that differs from the backing field's starting 0), so the flag is
            // cleared once loading is done.
            IsModified = false;
            DeleteGroupCommand = new RelayCommand(DeleteGroup);
            InitContextMenuItems();
        }
        
        public event Action<FaceDatabaseGroupVm> GroupDeleting;

        public Guid Id { get; }

        public string ExternalId { get; }

        public FaceGroup Group { get; }

        public ObservableCollection<ContextMenuItem> MenuItems { get; set; }

        public int Color
        {
            get { return _color; }
            set
            {
                // IsModified only goes from false to true here; setting the same color again
                // leaves it as it was, while the brush is rebuilt on every set.
                if (_color != value)
                {
                    IsModified = true;
                }

                _color = value;
                // -1 means no color: for example, -1 yields Colors.Transparent for the
                // single-color brush, and any other value is converted to a Color.
                var groupColor = _color == -1 ? Colors.Transparent : _color.GetColorFromInt();
                GroupsBrush = new List<Color>{groupColor}.GetBrushFromColor();
            }
        }

        public string Name 
        { 
            get { return NotifyPropertyGet(() => Name); } 
            set
            {
                // Compares against the current value before storing, so only a real change flags
                // the group as modified.
                if (Name != value)
                {
                    IsModified = true;
                }
                NotifyPropertySet(() => Name, value); 
            }
        }

        public int FaceCount 
        { 
            get { return NotifyPropertyGet(() => FaceCount); } 
            set { NotifyPropertySet(() => FaceCount, value); }
        }

        public DrawingBrush GroupsBrush
        {
            get { return NotifyPropertyGet(() => GroupsBrush); }
            private set { NotifyPropertySet(() => GroupsBrush, value); }
        }

        public bool IsAlarm
        {
            get { return NotifyPropertyGet(() => IsAlarm); }
            set
            {
                if (IsAlarm != value)
                {
                    IsModified = true;
                }

                NotifyPropertySet(() => IsAlarm, value);
            }
        }

        public bool IsModified
        {
            get { return NotifyPropertyGet(() => IsModified); }
            set { NotifyPropertySet(() => IsModified, value); }
        }

        public bool IsSelected
        {
            get { return NotifyPropertyGet(() => IsSelected); }
            set { NotifyPropertySet(() => IsSelected, value); }
        }

        public ICommand DeleteGroupCommand { get; }

        private void InitContextMenuItems()
        {
            MenuItems = new ObservableCollection<ContextMenuItem>();
            var contextMenuItem = ContextMenuItem.CreateContextMenuItem(
                Localization.Strings.FaceRecognitionPlugin.GroupManagement.Delete,
                ContextMenuAction.Remove, true);
            contextMenuItem.ActionExecuted += OnDeleteContextMenuActionExecuted;
            MenuItems.Add(contextMenuItem);
        }

        /// <summary>
        /// The optional parameter lets one method serve both as the RelayCommand action and as the
        /// context-menu handler; the argument is ignored.
        /// </summary>
        private void DeleteGroup(object o = null)
        {
            GroupDeleting?.Invoke(this);
        }

        private void OnDeleteContextMenuActionExecuted(ContextMenuAction contextMenuAction)
        {
            DeleteGroup();
        }
    }
}
