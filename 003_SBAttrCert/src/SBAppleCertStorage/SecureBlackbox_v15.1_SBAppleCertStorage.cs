/*
 * Collects the message texts and numeric codes used when the Apple certificate storage reports
 * errors, and declares the event signature for reporting a trust evaluation result. Every message
 * constant has an integer constant with the same stem after the S or Int prefix, so a message and
 * its code can be kept together.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SBAppleCertStorage
{
  /// <summary>
  /// Handler signature that carries the evaluation result twice: as text in res and as the trust
  /// result enum in resType, alongside the sender.
  /// </summary>
  public delegate void TElEvaluationResultEvent(object Sender, string res, SBAppleCommon.SB_SecTrustResultType resType);

  /// <summary>
  /// The class holds only constants, so the layout attribute has no instance fields to arrange.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public static class __Global
  {
    /* Exceptions error messages*/
    internal const string
      SIndexOutOfBounds  = "Index out of bounds",
      SUnsupportedAlgorithm = "Unsupported algorithm",
      SNoResult = "No result objects from Apple Security Framework API",
      SReadOnly = "Cannot modify - storage is in ReadOnly mode",
      SNoPassword = "Only password protected private keys allowed",
      SMatchingPrivKeyNotFound = "Matching private key not found",
      SFailedToClearAll = "Failed to clear keychain due to Apple Security Framework error: ",
      SFailedToGetPrivateKey = "Failed to retrieve certificate private key",
      SFailedToAddCertificate = "Failed to add certificate to keychain due to Apple Security Framework error: ",
      SFailedToSetTrusted = "Failed to set certificate as trusted due to Apple Security Framework error: ",
      SUnableToDeleteCertificate = "Unable to delete certificate due to Apple Security Framework error: ",
      SFailedToBind = "Binding to existing private key failed due to Apple Security Framework error: ",
      SFailedToExport = "Failed to export certificate and private key due to Apple Security Framework error: ",
      SFailedToValidateCertificate = "Failed to validate certificate due to Apple Security Framework error: ",
      SFailedToGetCertificates = "Failed to get certificates due to Apple Security Framework error: ",
      SFailedToGetKeychains = "Failed to get list of keychains due to Apple Security Framework error: ",
      SFailedToChangeSearchList = "Failed to change keychain search list due to Apple Security Framework error: ",
      SFailedToOpenKeychain = "Failed to open keychain due to Apple Security Framework error: ",
      SUnableToDeleteKeychain = "Unable to delete keychain due to Apple Security Framework error: ",
      SUnableToCreateKeychain = "Unable to create keychain due to Apple Security Framework error: ",
      SComponentNotAvailable = "TElAppleCertStorage is not available on current OS";

    /// <summary>
    /// Codes run from 1 to 20 in the same order as the messages above, while the not-available code
    /// stands apart at 100. Changing a value changes the code any caller sees for that condition.
    /// </summary>
    internal const Int32
      IntIndexOutOfBounds = (Int32)1,
      IntUnsupportedAlgorithm = (Int32)2,
      IntNoResult = (Int32)3,
      IntReadOnly = (Int32)4,
      IntNoPassword = (Int32)5,
      IntMatchingPrivKeyNotFound = (Int32)6,
      IntFailedToClearAll = (Int32)7,
      IntFailedToGetPrivateKey = (Int32)8,
      IntFailedToAddCertificate = (Int32)9,
      IntFailedToSetTrusted = (Int32)10,
      IntUnableToDeleteCertificate = (Int32)11,
      IntFailedToBind = (Int32)12,
      IntFailedToExport = (Int32)13,
      IntFailedToValidateCertificate = (Int32)14,
      IntFailedToGetCertificates = (Int32)15,
      IntFailedToGetKeychains = (Int32)16,
      IntFailedToChangeSearchList = (Int32)17,
      IntFailedToOpenKeychain = (Int32)18,
      IntUnableToDeleteKeychain = (Int32)19,
      IntUnableToCreateKeychain = (Int32)20,
      IntComponentNotAvailable = (Int32)100;
  }
}
