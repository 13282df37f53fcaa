using System.Windows.Forms;
using System;

// bring the delegates here just so they are easy to find
namespace PDAClient
{
    /// <summary>
    /// Shared delegate types for callbacks that get or set a window or control value.
    /// </summary>
    public delegate void     VoidDelegate();
    public delegate string   StringDelegate();
    public delegate bool     BooleanDelegate();
    public delegate bool     SetWindowPropertyDelegate(IntPtr hWnd);
    public delegate IntPtr   GetWindowInfoDelegate();
    public delegate void     SetBooleanPropertyDelegate(bool visible);
    public delegate void     SetIntegerPropetyDelegate(int value);
    public delegate void     SetStringPropertyDelegate(string text);
}
