/*
 * A palette entry that is not a color: its command raises Selected, and the picker view model
 * answers by opening its advanced color dialog.
 */
using System;
using System.Windows.Input;
using Gardalor.GUI;
using RelayCommand = GUISDK.Controls.RelayCommand;

namespace FaceRecognition.Client.FaceDatabase.ColorPicker
{
    internal class PlusItemVm : ColorPickerItemVm
    {
        public event Action Selected;

        public ICommand SelectCommand => new RelayCommand(Select);

        private void Select(object obj)
        {
            Selected?.Invoke();
        }
    }
}
