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
        private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_CHAR = 0x102;

        /// <summary>
        /// Presses and releases the key with virtual-key code <paramref name="vk"/> in the focused
        /// window of this program: the key goes through the same preprocessing (dialog keys such as
        /// Tab move the focus) and window messages a key from the keyboard does.
        /// </summary>
        public static void SendKeyboardKey(byte vk)
        {
            Control target = null;
            foreach (Form form in Application.OpenForms) {
                target = FindFocused(form);
                if (target != null)
                    break;
            }
            if (target == null)
                return;     // the focus is in no window of this program
            if (target.InvokeRequired) {
                target.BeginInvoke(new MethodInvoker(delegate { Press(target, vk); }));
                return;
            }
            Press(target, vk);
        }

        private static void Press(Control target, byte vk)
        {
            Message down = Message.Create(target.Handle, WM_KEYDOWN, (IntPtr)vk, IntPtr.Zero);
            if (target.PreProcessControlMessage(ref down) != PreProcessControlState.MessageProcessed) {
                target.WindowTarget.OnMessage(ref down);
                char ch = CharOf((Keys)vk);
                if (ch != '\0') {
                    Message chr = Message.Create(target.Handle, WM_CHAR, (IntPtr)ch, IntPtr.Zero);
                    target.WindowTarget.OnMessage(ref chr);
                }
            }
            if (target.IsHandleCreated && !target.IsDisposed) {
                Message up = Message.Create(target.Handle, WM_KEYUP, (IntPtr)vk, IntPtr.Zero);
                target.WindowTarget.OnMessage(ref up);
            }
        }

        private static Control FindFocused(Control control)
        {
            if (control.Focused)
                return control;
            foreach (Control child in control.Controls) {
                Control focused = FindFocused(child);
                if (focused != null)
                    return focused;
            }
            return null;
        }

        /// <summary>The character the key types without Shift, or '\0'.</summary>
        private static char CharOf(Keys key)
        {
            switch (key) {
                case Keys.Tab: return '\t';
                case Keys.Enter: return '\r';
                case Keys.Back: return '\b';
                case Keys.Escape: return (char)27;
                case Keys.Space: return ' ';
            }
            if (key >= Keys.D0 && key <= Keys.D9)
                return (char)('0' + (key - Keys.D0));
            if (key >= Keys.A && key <= Keys.Z)
                return (char)('a' + (key - Keys.A));
            return '\0';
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
