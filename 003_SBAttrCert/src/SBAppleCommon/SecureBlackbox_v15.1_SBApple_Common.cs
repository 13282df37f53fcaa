/*
 * Names the system framework paths used for native binding, decides once whether the Security
 * library can be reached, and declares small holder classes named after native Core Foundation and
 * Security types. Initialized is computed by the static initializer calling Initialize, which
 * treats a missing library as a false result and lets any other exception escape. Each holder
 * class carries a single static Value field, so whatever is stored there is one value shared by
 * the whole process rather than per object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SBAppleCommon
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public static class __Global
  {
    /// <summary>
    /// Absolute paths to the system Core Foundation, Security and Foundation frameworks, usable as
    /// library names in native import declarations.
    /// </summary>
    internal const string CFFramework = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
    internal const string SecFramework = "/System/Library/Frameworks/Security.framework/Security";
    internal const string FFramework = "/System/Library/Frameworks/Foundation.framework/Foundation";

    /// <summary>
    /// Returns true when the probe call completes and false when it throws DllNotFoundException.
    /// Any other exception is rethrown, so the false assigned just before the rethrow is never
    /// returned.
    /// </summary>
    internal static bool Initialize()
    {
      bool result = true;
      try
      {
        TElAppleCommon.libSecHandle();
      }
      catch (DllNotFoundException)
      {
        result = false;
      }
      catch (Exception)
      {
        result = false;
        throw;
      }
      return result;
    }

    /// <summary>
    /// Evaluated once, when the class is first initialized. An exception rethrown by Initialize
    /// surfaces as a TypeInitializationException, and later access to the class fails as well.
    /// </summary>
    public static readonly bool Initialized = Initialize();
  }

  /// <summary>
  /// Static holder for a native status value; like the others below, it has no instances, only the
  /// shared Value field.
  /// </summary>
  internal static class SB_OSStatus
  {
    public static int Value;
  }

  internal static class SB_CFIndex
  {
    public static int Value;
  }

  internal static class SB_CFHashCode
  {
    public static uint Value;
  }

  internal static class SB_CFTypeRef
  {
    public static IntPtr Value;
  }

  internal static class SB_CFErrorRef
  {
    public static IntPtr Value;
  }

  internal static class SB_CFNullRef
  {
    public static IntPtr Value;
  }

  internal static class SB_CFArrayRef
  {
    public static IntPtr Value;
  }

  internal static class SB_CFMutableArrayRef
  {
    public static IntPtr Value;
  }

  internal static class SB_CFDictionaryRef
  {
    public static IntPtr Value;
  }

  internal static class SB_CFMutableDictionaryRef
  {
    public static IntPtr Value;
  }

  internal static class SB_CFBooleanRef
  {
    public static IntPtr Value;
  }

  internal static class SB_CFAllocatorRef
  {
    public static IntPtr Value;
  }

  internal static class SB_CFStringRef
  {
    public static IntPtr Value;
  }

  internal static class SB_CFDataRef
  {
    public static IntPtr Value;
  }

  internal static class SB_CFMutableDataRef
  {
    public static IntPtr Value;
  }

  internal static class SB_PCFDictionaryKeyCallBacks
  {
    public static IntPtr Value;
  }

  internal static class SB_PCFDictionaryValueCallBacks
  {
    public static IntPtr Value;
  }

  internal static class SB_PCFArrayCallBacks
  {
    public static IntPtr Value;
  }

  internal static class SB_PSecKeychainStatus
  {
    public static IntPtr Value;
  }

  internal static class SB_PSecExternalFormat
  {
    public static IntPtr Value;
  }

  internal static class SB_PSecExternalItemType
  {
    public static IntPtr Value;
  }

  internal static class SB_SecKeychainRef
  {
    public static IntPtr Value;
  }

  internal static class SB_SecAccessRef
  {
    public static IntPtr Value;
  }

  internal static class SB_SecKeychainItemRef
  {
    public static IntPtr Value;
  }

  internal static class SB_PSecItemImportExportKeyParameters
  {
    public static IntPtr Value;
  }

  internal static class SB_PSecKeychainAttribute
  {
    public static IntPtr Value;
  }

  /// <summary>
  /// Unlike most holders, this one and SB_AuthorizationItemArr hold managed arrays of the structs
  /// rather than a native pointer.
  /// </summary>
  internal static class SB_SecKeychainAttributeArr
  {
    public static SB_SecKeychainAttribute[] Value;
  }

  internal static class SB_PSecKeychainAttributeArr
  {
    public static IntPtr Value;
  }

  internal static class SB_PSecKeychainAttributeList
  {
    public static IntPtr Value;
  }

  internal static class SB_AuthorizationRef
  {
    public static IntPtr Value;
  }

  internal static class SB_PAuthorizationItem
  {
    public static IntPtr Value;
  }

  internal static class SB_AuthorizationItemArr
  {
    public static SB_AuthorizationItem[] Value;
  }

  internal static class SB_PAuthorizationItemArr
  {
    public static IntPtr Value;
  }

  internal static class SB_PAuthorizationItemSet
  {
    public static IntPtr Value;
  }

  internal static class SB_SecTrustRef
  {
    public static IntPtr Value;
  }

  internal static class SB_SecCertificateRef
  {
    public static IntPtr Value;
  }

  internal static class SB_SecIdentityRef
  {
    public static IntPtr Value;
  }

  internal static class SB_SecKeyRef
  {
    public static IntPtr Value;
  }

  internal static class SB_SecPolicyRef
  {
    public static IntPtr Value;
  }
}
