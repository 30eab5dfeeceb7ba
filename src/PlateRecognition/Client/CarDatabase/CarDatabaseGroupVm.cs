/*
 * Wraps a CarGroup record for the car database group list. The constructor copies the record's
 * name, ids, intercept and barrier flags and colour into bindable properties. Setting the colour
 * rebuilds the brush the view draws. The wrapped CarGroup itself is kept, and nothing here writes
 * edits back to it.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media;
using GUISDK.Helpers;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;

namespace PlateRecognition.Client.CarDatabase
{
    class CarDatabaseGroupVm : BaseViewModel
    {
        public Guid Id { get; }
        public string ExternalSysId { get; }
        public string ExternalId { get; }

        /// <summary>
        /// Raw ARGB integer. Unlike the other properties it keeps its own field and bypasses
        /// NotifyPropertySet, so a change reaches the view only through the GroupsBrush assignment.
        /// </summary>
        public int ArgbColor
        {
            get { return _argbColor; }
            set
            {
                // Stored first because the conversion below reads ArgbColor back.
                _argbColor = value;
                // -1 means no colour, so the brush becomes transparent instead of going through
                // the int-to-colour helper.
                Color color = _argbColor == -1 ? Colors.Transparent : BrushColorIntConverterHelper.GetColorFromInt(ArgbColor);
                GroupsBrush = BrushColorIntConverterHelper.GetBrushFromColor(new System.Collections.Generic.List<Color>{color});
            }
        }

        public string Name
        {
            get { return NotifyPropertyGet(() => Name); }
            set { NotifyPropertySet(() => Name, value); }
        }

        public DrawingBrush GroupsBrush
        {
            get { return NotifyPropertyGet(() => GroupsBrush); }
            set { NotifyPropertySet(() => GroupsBrush, value); }
        }

        public bool IsBarrierAccess
        {
            get { return NotifyPropertyGet(() => IsBarrierAccess); }
            set { NotifyPropertySet(() => IsBarrierAccess, value); }
        }

        public bool IsAlarm
        {
            get { return NotifyPropertyGet(() => IsAlarm); }
            set { NotifyPropertySet(() => IsAlarm, value); }
        }

        public ICommand DoubleClickCommand
        {
            get { return NotifyPropertyGet(() => DoubleClickCommand); }
            set { NotifyPropertySet(() => DoubleClickCommand, value); }
        }

        public CarGroup CarGroup { get; private set; }
        private int _argbColor;

        public CarDatabaseGroupVm(CarGroup carGroup)
        {
            CarGroup = carGroup;
            Name = carGroup.Name;
            Id = carGroup.Id;
            ExternalId = carGroup.ExternalId;
            ExternalSysId = carGroup.ExternalSysId;
            IsAlarm = carGroup.Intercept;
            IsBarrierAccess = carGroup.OpenBarrier;
            // Assigned through the property rather than the field so that GroupsBrush is built
            // from the record's colour.
            ArgbColor = carGroup.Color;
        }
    }
}
