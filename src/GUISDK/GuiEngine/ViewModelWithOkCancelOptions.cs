using System;
using System.Windows.Input;
using GUISDK.Controls;
using GUISDK.Helpers;

namespace GUISDK.GuiEngine
{
    /// <summary>
    /// Base of the client's dialog view models (091's templates and parking count dialogs, 111's face selector): a header,
    /// OK (enabled by CanProcessOk) and Cancel; either asks the dialog showing the model to close with its answer.
    /// </summary>
    public abstract class ViewModelWithOkCancelOptions : BaseViewModel, IDisposable
    {
        protected ViewModelWithOkCancelOptions(string header, string description)
        {
            Header = header;
            Description = description;
            OkCommand = new RelayCommand(OnOk, CanProcessOk);
            CancelCommand = new RelayCommand(OnCancel);
        }

        public string Header { get; }

        public string Description { get; }

        public ICommand OkCommand
        {
            get => NotifyPropertyGet(() => OkCommand);
            protected set => NotifyPropertySet(() => OkCommand, value);
        }

        public ICommand CancelCommand { get; }

        /// <summary>True after OK, false after Cancel, null while open.</summary>
        public bool? DialogResult { get; private set; }

        /// <summary>The dialog was closed with OK (091's parking count dialog).</summary>
        public bool IsOkPressed => DialogResult == true;

        /// <summary>Raised with the answer when OK or Cancel is chosen.</summary>
        public event Action<bool?> CloseRequested;

        protected virtual bool CanProcessOk(object o)
        {
            return true;
        }

        protected void OnOk(object o)
        {
            DialogResult = true;
            CloseRequested?.Invoke(true);
        }

        protected void OnCancel(object o)
        {
            DialogResult = false;
            CloseRequested?.Invoke(false);
        }

        public virtual void Dispose()
        {
        }
    }
}
