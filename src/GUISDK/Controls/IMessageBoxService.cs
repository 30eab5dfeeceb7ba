using System.Windows;

namespace GUISDK.Controls
{
    /// <summary>
    /// The editor's message boxes (028's ShelfFullnessEditorViewModel warns through it,
    /// ShelfVideoAnalysisClient makes one over the editor window). The callers named its namespace GUISDK.Controls.MessageBox;
    /// a namespace of that name would hide WPF's MessageBox from McMessageBox, so it is here.
    /// </summary>
    public interface IMessageBoxService
    {
        void ShowWarning(string text);
    }

    /// <summary>The client's message box (McMessageBox) over the given window.</summary>
    public class MessageBoxService : IMessageBoxService
    {
        private readonly Window _owner;

        public MessageBoxService(Window owner)
        {
            _owner = owner;
        }

        public void ShowWarning(string text)
        {
            McMessageBox.Show(_owner, text, string.Empty, McMessageBoxButton.Ok, MessageBoxType.Warning);
        }
    }
}
