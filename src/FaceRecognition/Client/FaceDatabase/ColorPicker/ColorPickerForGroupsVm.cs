/*
 * View model for a color palette that sets a face group's color, offering nine preset swatches
 * plus a trailing plus item that opens an advanced color dialog. Picking a swatch closes the
 * popups and writes the swatch's color, as an int, to the selected group. When the dialog opens,
 * the current swatch is remembered and cleared; on OK the dialog's color is written, otherwise the
 * remembered swatch is selected again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using FaceRecognition.Client.Common;
using GUISDK;
using GUISDK.Helpers;

namespace FaceRecognition.Client.FaceDatabase.ColorPicker
{
    internal class ColorPickerForGroupsVm : BaseViewModel
    {
        private AdvancedColorPickerDialog _advancedColorPicker;
        private ColorPickerItemVm _previousSelectedItem;

        public ColorPickerForGroupsVm()
        {
            Colors = new ObservableCollection<ColorPickerItemVm>
            {
                new ColorItemVm {ColorBrush = ColorStringToBrushConverter.Convert("#FF0000")},
                new ColorItemVm {ColorBrush = ColorStringToBrushConverter.Convert("#FF5C00")},
                new ColorItemVm {ColorBrush = ColorStringToBrushConverter.Convert("#F8C01A")},
                new ColorItemVm {ColorBrush = ColorStringToBrushConverter.Convert("#00FF00")},
                new ColorItemVm {ColorBrush = ColorStringToBrushConverter.Convert("#00B050")},
                new ColorItemVm {ColorBrush = ColorStringToBrushConverter.Convert("#00FFFF")},
                new ColorItemVm {ColorBrush = ColorStringToBrushConverter.Convert("#0000FF")},
                new ColorItemVm {ColorBrush = ColorStringToBrushConverter.Convert("#FF00FF")},
                new ColorItemVm {ColorBrush = ColorStringToBrushConverter.Convert("#7030A0")},
            };

            var plusItem = new PlusItemVm();
            // The plus item is never a selection; it only opens the dialog.
            plusItem.Selected += () => { IsColorPickerDialogOpen = true; };
            Colors.Add(plusItem);
        }

        public FaceDatabaseGroupVm SelectedFaceGroup
        {
            get => NotifyPropertyGet(() => SelectedFaceGroup);
            set
            {
                NotifyPropertySet(() => SelectedFaceGroup, value);
                // Switching groups closes any open popup and then preselects the swatch that
                // matches the new group's color.
                Close();
                SelectColorIfPossible();
            }
        }

        public ObservableCollection<ColorPickerItemVm> Colors
        {
            get => NotifyPropertyGet(() => Colors);
            set => NotifyPropertySet(() => Colors, value);
        }

        public ColorPickerItemVm SelectedColor
        {
            get => NotifyPropertyGet(() => SelectedColor);
            set
            {
                if (value is PlusItemVm)
                {
                    // Choosing the plus item leaves no swatch selected instead of storing the plus
                    // item.
                    NotifyPropertySet(() => SelectedColor, null);
                    return;
                }

                NotifyPropertySet(() => SelectedColor, value);
                if (SelectedColor != null)
                {
                    // Any non-null swatch assignment writes the group's color, including
                    // assignments made by code when restoring or preselecting.
                    SetColorItem(SelectedColor);
                }
            }
        }

        public bool IsColorPickerDialogOpen
        {
            get => NotifyPropertyGet(() => IsColorPickerDialogOpen);
            set
            {
                NotifyPropertySet(() => IsColorPickerDialogOpen, value);
                if (!IsColorPickerDialogOpen)
                    return;
                // The current swatch is saved so that OnAdvancedColorPickerClosed can restore it
                // if the dialog is not confirmed, and the selection is then cleared.
                _previousSelectedItem = SelectedColor;
                SelectedColor = null;
            }
        }

        public bool IsPaletteOpen
        {
            get => NotifyPropertyGet(() => IsPaletteOpen);
            set => NotifyPropertySet(() => IsPaletteOpen, value);
        }

        public void Close()
        {
            IsColorPickerDialogOpen = false;
            IsPaletteOpen = false;
            // Close drops the remembered swatch, so any caller that needs it must read it first.
            _previousSelectedItem = null;
        }

        public void SetAdvancedColorPicker(AdvancedColorPickerDialog colorPickerDialog)
        {
            // Detaching from the previous dialog keeps only one dialog wired to this view model.
            if (_advancedColorPicker != null)
            {
                _advancedColorPicker.DialogResultEvent -= OnAdvancedColorPickerClosed;
            }

            _advancedColorPicker = colorPickerDialog;
            _advancedColorPicker.DialogResultEvent += OnAdvancedColorPickerClosed;
        }

        private void SetColorItem(ColorPickerItemVm item)
        {
            var colorItem = item as ColorItemVm;
            if (colorItem == null)
                return;

            Close();
            SetColor(colorItem.ColorBrush);
        }

        private void SetColor(SolidColorBrush brush)
        {
            var colorInt = BrushColorIntConverterHelper.GetIntFromColor(brush.Color);
            // Requires SelectedFaceGroup to be set.
            SelectedFaceGroup.Color = colorInt;
        }

        private void OnAdvancedColorPickerClosed(object sender, EventArgs e)
        {
            // Copied here because Close clears the field.
            var previousSelectedItem = _previousSelectedItem;
            // Setting the flag to false skips the save-and-clear branch of its setter.
            IsColorPickerDialogOpen = false;
            Close();
            var args = e as AdvancedColorPickerDialogEventArgs;
            if (args == null)
                return;

            if (args.DialogResult == AdvancedColorPickerDialogResult.Ok)
            {
                SetColor(args.SelectedColor);
                return;
            }

            if (previousSelectedItem == null)
                return;

            // Reassigning the swatch goes through the setter, which writes its color to the group
            // again.
            SelectedColor = previousSelectedItem;
        }

        private void SelectColorIfPossible()
        {
            if (SelectedFaceGroup == null)
                return;

            var selectedGroupsColor = BrushColorIntConverterHelper.GetColorFromInt(SelectedFaceGroup.Color);
            var currentColors = Colors.OfType<ColorItemVm>().ToList();

            // If no preset matches the group's color, no swatch is left selected; a match is
            // written back to the group through the setter.
            SelectedColor = currentColors.Find(itemVm => itemVm.ColorBrush.Color == selectedGroupsColor);
        }
    }
}
