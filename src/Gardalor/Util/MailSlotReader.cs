/*
 * Wraps a Win32 mailslot that this process creates and reads. Connect creates the slot under
 * \\.\mailslot\ plus the given name, and ReadSlot returns the next waiting message as text or
 * null. Close releases the handle, and the finalizer calls Close too.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Gardalor.Util
{
    public class MailSlotReader
    {
        #region Win32 API
        private const string kernel32dll = "kernel32.dll";
        /// <summary>
        /// The value CreateMailslot returns on failure. The handle starts at this value, so
        /// IsConnected is false before Connect.
        /// </summary>
        private const long INVALID_VALUE = -1;
        [DllImport(kernel32dll)]
        private static extern IntPtr CreateMailslot(string lpName, uint nMaxMessageSize, uint lReadTimeout, IntPtr lpSecurityAttributes);
        [DllImport(kernel32dll)]
        private static extern bool GetMailslotInfo(IntPtr hMailslot, int lpMaxMessageSize, out int lpNextSize, IntPtr lpMessageCount, IntPtr lpReadTimeout);
        [DllImport(kernel32dll)]
        private static extern int ReadFile(IntPtr hFile, IntPtr lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr overlapped);
        [DllImport(kernel32dll)]
        private static extern int CloseHandle(IntPtr hObject);

        private IntPtr readHandle = new IntPtr(INVALID_VALUE);
        private string slotName;
        #endregion

        #region Public methods
        public MailSlotReader(string slotName)
        {
            this.slotName = slotName;
        }

        ~MailSlotReader()
        {
            Close();
        }

        public bool Connect()
        {
            // A maximum message size of 0 accepts messages of any size, and a read timeout of 0
            // makes reads return at once instead of waiting.
            readHandle = CreateMailslot(@"\\.\mailslot\" + slotName, 0, 0, IntPtr.Zero);
            return readHandle.ToInt64() != INVALID_VALUE;
        }

        public bool IsConnected => readHandle.ToInt64() != INVALID_VALUE;

        public string ReadSlot()
        {
            int nNextSize = 0;
            // lpNextSize is -1 when the slot holds no message, which makes ReadSlot return null.
            GetMailslotInfo(readHandle, 0, out nNextSize, IntPtr.Zero, IntPtr.Zero);
            if (nNextSize != -1)
            {
                byte[] buffer = new byte[nNextSize];
                // The buffer is pinned so ReadFile can write into it through a raw pointer, and
                // the finally block always unpins it.
                GCHandle pinnedMessage = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    IntPtr msgPtr = pinnedMessage.AddrOfPinnedObject();
                    ReadFile(readHandle, msgPtr, nNextSize, out int readed, IntPtr.Zero);
                    // The bytes are decoded with Encoding.Default. If an exception occurs, it is
                    // logged and null is returned.
                    return Encoding.Default.GetString(buffer);
                }
                catch (Exception e)
                {
                    ErrorLogger.Error(e);
                }
                finally
                {
                    pinnedMessage.Free();
                }
            }
            return null;
        }

        public void Close()
        {
            // Resets the handle afterwards so IsConnected reports false.
            CloseHandle(readHandle);
            readHandle = new IntPtr(INVALID_VALUE);
        }
        #endregion
    }
}
