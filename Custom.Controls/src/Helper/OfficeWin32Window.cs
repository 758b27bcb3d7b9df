using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Custom.Controls.Helper
{
    /// <summary>
    /// The OLE interface through which an Office window object hands out its window handle.
    /// </summary>
    [ComImport]
    [Guid("00000114-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleWindow
    {
        void GetWindow(out IntPtr phwnd);
        void ContextSensitiveHelp([In, MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
    }

    /// <summary>
    /// An owner for forms and message boxes, made from an Outlook window object.
    /// </summary>
    public class OfficeWin32Window : IWin32Window
    {
        private IntPtr m_Handle = IntPtr.Zero;

        public OfficeWin32Window(object window)
        {
            var oleWindow = window as IOleWindow;
            if (oleWindow != null)
            {
                oleWindow.GetWindow(out m_Handle);
            }
        }

        public IntPtr Handle
        {
            get { return m_Handle; }
        }
    }
}
