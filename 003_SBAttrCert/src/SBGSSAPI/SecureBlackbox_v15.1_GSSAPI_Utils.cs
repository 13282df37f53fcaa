/*
 * Loads native libraries and looks up their exported functions through one abstract interface,
 * with a Windows, a Linux and a macOS implementation. The Windows class forwards straight to
 * kernel32. The Linux and macOS classes call dlopen, dlsym and dlclose from libdl.so.2 or
 * libSystem.dylib and, after each call, read dlerror into ErrStr. CurrentOS returns a short name
 * based on the runtime platform and, on Unix-like systems, on whether four top-level directories
 * exist. A handle returned by LoadLibrary is the one later passed to GetProcAddress and
 * FreeLibrary of the same platform class.
 */
using System;
using System.Runtime.InteropServices;

namespace SBGSSAPI {
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  internal abstract class TElGSSAPIDllUtils {
    #region Private fields declaration

    /// <summary>
    /// Text of the last dynamic loader error. Each Unix call resets it to empty first, and the
    /// Windows class never writes it.
    /// </summary>
    string FErrStr;

    #endregion Private fields declaration

    #region Abstract methods

    public abstract IntPtr LoadLibrary(string dllname);
    public abstract bool FreeLibrary(IntPtr hModule);
    public abstract IntPtr GetProcAddress(IntPtr hModule, string procname);
    #endregion Abstract methods

    #region Properties

    public string ErrStr { get => FErrStr; set => FErrStr = value; }

    #endregion Properties

    #region Methods

    public TElGSSAPIDllUtils()
    {
      FErrStr = "";
    }

    /// <summary>
    /// Example: PlatformID.Unix with /Applications, /System, /Users and /Volumes all present gives
    /// Mac, and the same platform with any of them missing gives Linux. Any platform other than
    /// Unix, MacOSX or the value 128 gives Win.
    /// </summary>
    public static string CurrentOS()
    {
      int osver;        
      string result = "";
      osver = (int)Environment.OSVersion.Platform;
      if (osver == (int)PlatformID.Unix || osver == (int)PlatformID.MacOSX || osver == 128)
      {
        if (System.IO.Directory.Exists("/Applications") && System.IO.Directory.Exists("/System") && System.IO.Directory.Exists("/Users") && System.IO.Directory.Exists("/Volumes"))
        {
          result = "Mac";
        }
        else
        {
          result = "Linux";
        }
      }
      else
      {
        result = "Win";
      }
      return result;
    }
    #endregion Methods
  }

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  internal class TElGSSAPIDllUtilsWin : TElGSSAPIDllUtils {

    [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr WLoadLibrary(string dllname);
    [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool WFreeLibrary(IntPtr hModule);
    /// <summary>
    /// Uses the ANSI character set because kernel32 exports GetProcAddress only with a
    /// narrow-character name. Best-fit mapping is off, so unmappable characters in the name are not
    /// replaced by lookalikes.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false)]
    public static extern IntPtr WGetProcAddress(IntPtr hModule, string procname);

    /// <summary>
    /// Returns the kernel32 result as is, which is IntPtr.Zero on failure. Error detail is left for
    /// Marshal.GetLastWin32Error, which SetLastError enables.
    /// </summary>
    public override IntPtr LoadLibrary(string dllname)
    {
      var result = WLoadLibrary(dllname);
      return result;
    }

    public override bool FreeLibrary(IntPtr hModule)
    {
      var result = WFreeLibrary(hModule);
      return result;
    }

    public override IntPtr GetProcAddress(IntPtr hModule, string procname)
    {
      var result = WGetProcAddress(hModule, procname);
      return result;
    }

  }

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  internal class TElGSSAPIDllUtilsLinux : TElGSSAPIDllUtils {
  
    [DllImport("libdl.so.2", EntryPoint = "dlopen", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr dlopen(string name, int mode);
    [DllImport("libdl.so.2", EntryPoint = "dlsym", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr dlsym(IntPtr lib, string name);
    [DllImport("libdl.so.2", EntryPoint = "dlclose", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int dlclose(IntPtr lib);
    [DllImport("libdl.so.2", EntryPoint = "dlerror", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr dlerror();

    public override IntPtr LoadLibrary(string dllname)
    {
      IntPtr result = IntPtr.Zero;
      ErrStr = "";
      // Clears any pending loader error first, so the dlerror read after dlopen reports only this
      // call.
      dlerror();
      result = dlopen(dllname, 1);
      IntPtr p = dlerror();
      if (p != IntPtr.Zero)
      {
        ErrStr = Marshal.PtrToStringAnsi(p);
      }
      return result;
    }

    /// <summary>
    /// Success is judged by dlerror after dlclose, not by dlclose's return code: the result is true
    /// only when no error text is pending.
    /// </summary>
    public override bool FreeLibrary(IntPtr hModule)
    {
      IntPtr p;
      bool Result = false;
      ErrStr = "";
      dlerror();
      dlclose(hModule);
      p = dlerror();
      if (p != IntPtr.Zero)
      {
        ErrStr = Marshal.PtrToStringAnsi(p);
      }
      else Result = true;
      return Result;
    }

    public override IntPtr GetProcAddress(IntPtr hModule, string procname)
    {
      IntPtr result;
      ErrStr = "";
      dlerror();
      // A symbol can resolve to a null address, so a null return alone is not taken as failure.
      // Only an error text from dlerror forces the result to zero.
      IntPtr arch = dlsym(hModule, procname);
      IntPtr p = dlerror();
      if (p != IntPtr.Zero)
      {
        result = IntPtr.Zero;
        ErrStr = Marshal.PtrToStringAnsi(p);
      } else result = arch;
      return result;
    }
  }

  /// <summary>
  /// Same logic as the Linux class; only the library the loader functions are imported from
  /// differs.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  internal class TElGSSAPIDllUtilsMac : TElGSSAPIDllUtils {

    [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "dlopen", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr dlopen(string name, int mode);
    [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "dlsym", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr dlsym(IntPtr lib, string name);
    [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "dlclose", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int dlclose(IntPtr lib);
    [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "dlerror", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr dlerror();

    public override IntPtr LoadLibrary(string dllname)
    {
      IntPtr result = IntPtr.Zero;
      ErrStr = "";
      dlerror();
      result = dlopen(dllname, 1);
      IntPtr p = dlerror();
      if (p != IntPtr.Zero)
      {
        ErrStr = Marshal.PtrToStringAnsi(p);
      }
      return result;
    }

    public override bool FreeLibrary(IntPtr hModule)
    {
      IntPtr p;
      bool Result = false;
      ErrStr = "";
      dlerror();
      dlclose(hModule);
      p = dlerror();
      if (p != IntPtr.Zero)
      {
        ErrStr = Marshal.PtrToStringAnsi(p);
      }
      else Result = true;
      return Result;
    }

    public override IntPtr GetProcAddress(IntPtr hModule, string procname)
    {
      IntPtr result;
      ErrStr = "";
      dlerror();
      IntPtr arch = dlsym(hModule, procname);
      IntPtr p = dlerror();
      if (p != IntPtr.Zero)
      {
        result = IntPtr.Zero;
        ErrStr = Marshal.PtrToStringAnsi(p);
      }
      else result = arch;
      return result;
    }
  }

}
