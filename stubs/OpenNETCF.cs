// Stand-in for the OpenNETCF Smart Device Framework (OpenNETCF.Win32) on the handheld: the members
// the program calls, done with Windows Forms on this host.
using System;
using System.Windows.Forms;

namespace OpenNETCF.Win32
{
    /// <summary>
    /// A registry key. The program only declares a field of this type (and never opens a key), so
    /// the type has no members here.
    /// </summary>
    public class RegistryKey
    {
    }

    public static class Core
    {
        /// <summary>
        /// Sends one press of the key with virtual-key code <paramref name="vk"/> to the focused
        /// window, as a keyboard would.
        /// </summary>
        public static void SendKeyboardKey(byte vk)
        {
            SendKeys.Send(SendKeysText((Keys)vk));
        }

        private static string SendKeysText(Keys key)
        {
            switch (key) {
                case Keys.Tab: return "{TAB}";
                case Keys.Enter: return "{ENTER}";
                case Keys.Back: return "{BACKSPACE}";
                case Keys.Escape: return "{ESC}";
                case Keys.Space: return " ";
                case Keys.PageUp: return "{PGUP}";
                case Keys.PageDown: return "{PGDN}";
            }
            if (key >= Keys.D0 && key <= Keys.D9)
                return ((char)('0' + (key - Keys.D0))).ToString();
            if (key >= Keys.A && key <= Keys.Z)
                return ((char)('a' + (key - Keys.A))).ToString();
            return "{" + key.ToString().ToUpperInvariant() + "}";
        }
    }

    public static class Win32Window
    {
        /// <summary>The handle of the window that has the mouse capture, or zero.</summary>
        public static IntPtr GetCapture()
        {
            foreach (Form form in Application.OpenForms) {
                Control captured = FindCapture(form);
                if (captured != null)
                    return captured.Handle;
            }
            return IntPtr.Zero;
        }

        private static Control FindCapture(Control control)
        {
            if (control.Capture)
                return control;
            foreach (Control child in control.Controls) {
                Control captured = FindCapture(child);
                if (captured != null)
                    return captured;
            }
            return null;
        }

        /// <summary>Activates the form of the window <paramref name="hWnd"/>; false if it is none of this program's.</summary>
        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            Control control = Control.FromHandle(hWnd);
            Form form = control == null ? null : (control as Form ?? control.FindForm());
            if (form == null)
                return false;
            form.Activate();
            return true;
        }
    }
}
