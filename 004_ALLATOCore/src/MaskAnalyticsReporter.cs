/*
 * Reports mask load, save, brushing, edit and serialization failures to UserAnalyticsMonitor as
 * feature events named by pipe-separated keys. Most reports carry a JSON-like string of key/value
 * details; some send a plain string or 0 instead. One shared instance is used, and callers can
 * wrap any report in TrackOnce so it fires only the first time a given event/key pair is seen.
 * Exception reports for load, save and edit go through one helper that builds the event name from
 * a category prefix. An extension method clones a mask handle and reports a null or invalid clone
 * under the calling member's name.
 */
using ImgCore;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.Core.Package;
using ALLATO.Framework.UserAnalytics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ALLATO.Core;

internal sealed class MaskAnalyticsReporter
{
  #region Singleton

  /// <summary>
  /// The single shared instance; its dedupe set lives as long as the instance does, so TrackOnce
  /// suppresses repeats across all callers for the life of the process.
  /// </summary>
  internal static MaskAnalyticsReporter Instance { get; } = new MaskAnalyticsReporter();

  #endregion

  #region TrackOnce

  /// <summary>
  /// Used only as the first part of the TrackOnce dedupe key; its member name becomes text in that
  /// key. The enum does not choose which report runs, since the caller supplies that action.
  /// </summary>
  internal enum MaskEvent
  {
    Load_FileNotExists,
    Load_ZeroSize,
    Load_Exception,
    Load_MissingEntryPointException,
    Load_NativeException,

    Load_FromPackageError,
    Load_FromFileError,
    Load_InvalidMask,

    Save_ToBuffer,
    Save_ToPackage,
    Save_UnauthorizedAccess,
    Save_Exception,
    Save_PathInProgress,
    Save_Error,
    Save_InvalidMask,
    Save_DuplicateVariantMasks,
    Save_DuplicateImageMasks,
  }

  /// <summary>
  /// The load, save and edit prefixes are passed to TrackException, which appends "|Exception",
  /// giving for example "MaskFail|Save|Exception".
  /// </summary>
  private const string c_loadFailedKey = "MaskFail|Load";
  private const string c_saveFailedKey = "MaskFail|Save";
  private const string c_brushingFailedKey = "MaskFail|Brushing";
  private const string c_editFailedKey = "MaskFail|Edit";
  private const string c_serializationFailedKey = "MaskFail|Serialization";
  private const string c_saveWarningKey = "MaskWarning|Save";
  private const string c_editWarningKey = "MaskWarning|Edit";

  /// <summary>
  /// Holds every event/key pair already reported. Keys are only added, never removed here, so each
  /// pair reports at most once per instance.
  /// </summary>
  private readonly HashSet<string> m_reportedKeys = [];
  private readonly object m_lockObject = new();

  /// <summary>
  /// Builds the key from the enum name and the caller's key, e.g. Load_ZeroSize with "img1" gives
  /// "Load_ZeroSize|img1". HashSet.Add returns false for a key already present, so the action runs
  /// only on first sight. The key is recorded before the action runs, so if the action throws, that
  /// pair is still treated as reported.
  /// </summary>
  internal void TrackOnce(MaskEvent argMaskEvent, string argDedupeKey, Action argReportAction)
  {
    string fullKey = $"{argMaskEvent}|{argDedupeKey}";

    // The lock covers both the set update and the report action, so the set stays consistent
    // across threads, and concurrent TrackOnce calls wait while any report runs.
    lock (m_lockObject)
    if (m_reportedKeys.Add(fullKey))
    {
      argReportAction();
    }
  }

  /// <summary>
  /// Records the native result code and the byte count of the package data that failed to load.
  /// </summary>
  internal void TrackLoadFailedByFromPackageError(
    IC_Result argIcResult, int argBytesLength)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Load|FromPackage",
      ToJson(
        new KeyValuePair<string, string>("Result", $"{argIcResult}"),
        new KeyValuePair<string, string>("BytesLength", $"{argBytesLength}")));

  /// <summary>
  /// Adds file size, read offset and whether loading ran in an external process to the result code.
  /// </summary>
  internal void TrackLoadFailedByFromFileError(
    IC_Result argIcResult, ulong argFileSize, uint argOffset, bool argLoadInExternalProcess)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Load|FromFile",
      ToJson(
        new KeyValuePair<string, string>("Result", $"{argIcResult}"),
        new KeyValuePair<string, string>("FileSize", $"{argFileSize}"),
        new KeyValuePair<string, string>("Offset", $"{argOffset}"),
        new KeyValuePair<string, string>("LoadExternal", $"{argLoadInExternalProcess}")));

  internal void TrackLoadFailedByFromBufferError(
    IC_Result argIcResult, ulong argBytesLength)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Load|FromBuffer",
      ToJson(
        new KeyValuePair<string, string>("Result", $"{argIcResult}"),
        new KeyValuePair<string, string>("BytesLength", $"{argBytesLength}")));

  /// <summary>
  /// Records whether the containing directory exists, which separates a missing file from a missing
  /// folder.
  /// </summary>
  internal void TrackLoadFailedByFileNotExists(
    bool argDirectoryExists, bool argLoadInExternalProcess)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Load|FileNotExists",
      ToJson(
        new KeyValuePair<string, string>("DirectoryExists", $"{argDirectoryExists}"),
        new KeyValuePair<string, string>("LoadExternal", $"{argLoadInExternalProcess}")));

  /// <summary>
  /// Takes creation and write times already formatted by the caller and passes them through
  /// unchanged.
  /// </summary>
  internal void TrackLoadFailedByZeroSize(
    FileAttributes argFileAttributes, string argCreationTimeFormatted, string argLastWriteTimeFormatted)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Load|ZeroSizeFile",
      ToJson(
        new KeyValuePair<string, string>("FileAttributes", $"{argFileAttributes}"),
        new KeyValuePair<string, string>("CreationTime", $"{argCreationTimeFormatted}"),
        new KeyValuePair<string, string>("LastWriteTime", $"{argLastWriteTimeFormatted}")));

  internal void TrackLoadFailedByInvalidMask(string argSource, ulong argBytesLength)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Load|InvalidMask",
      ToJson(
        new KeyValuePair<string, string>("Source", $"{argSource}"),
        new KeyValuePair<string, string>("BytesLength", $"{argBytesLength}")));

  /// <summary>
  /// Sent as "MaskFail|Load|Exception" with caller, extra details and exception type, but not the
  /// message.
  /// </summary>
  internal void TrackLoadFailedByException(string argCaller, Exception argException, string argOtherDetails = "")
    => TrackException(c_loadFailedKey, argCaller, argException, argOtherDetails);

  internal void TrackLoadFailedByMissingEntryPointException(
    string argCaller, EntryPointNotFoundException argException)
  {
    // Read first, before any other call here, so it still holds the error code left by the most
    // recent platform invoke that set it.
    int lastError = Marshal.GetLastWin32Error();
    UserAnalyticsMonitor.TrackFeature("MaskFail|Load|MissingEntryPoint",
      ToJson(
        new KeyValuePair<string, string>("Caller", argCaller),
        new KeyValuePair<string, string>("LastNativeError", $"{lastError}"),
        new KeyValuePair<string, string>("Message", $"{argException.Message}")));
  }

  internal void TrackLoadFailedByNativeException(string argCaller, SEHException argException)
  {
    // Read first, as in the missing-entry-point report, so the last native error is not replaced
    // before it is captured.
    int lastError = Marshal.GetLastWin32Error();
    UserAnalyticsMonitor.TrackFeature("MaskFail|Load|NativeException",
      ToJson(
        new KeyValuePair<string, string>("Caller", argCaller),
        new KeyValuePair<string, string>("LastNativeError", $"{lastError}"),
        new KeyValuePair<string, string>("ErrorCode", $"{argException.ErrorCode}"),
        new KeyValuePair<string, string>("Inner", $"{argException.InnerException?.GetType()}" ?? ""),
        new KeyValuePair<string, string>("Message", $"{argException.Message}"),
        new KeyValuePair<string, string>("InnerMsg", $"{argException.InnerException?.Message}" ?? "")));
  }

  /// <summary>
  /// Sends both the overall result and the package update result from the update call, plus data
  /// size and the recompress flag.
  /// </summary>
  internal void TrackSaveFailedBySaveToPackage(
    UpdateLocalAdjustmentsResults argResult, ulong argDataSize, bool argRecompressMask)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Save|ToPackage", ToJson(
      [
        new KeyValuePair<string, string>("Result", $"{argResult.Result}"),
        new KeyValuePair<string, string>("UpdateEipPackageResult", $"{argResult.UpdateEipPackageResult}"),
        new KeyValuePair<string, string>("DataSize", $"{argDataSize}"),
        new KeyValuePair<string, string>("RecompressMask", $"{argRecompressMask}"),
      ]));

  /// <summary>
  /// Sends the number 0 as the detail value; the event name alone carries the information.
  /// </summary>
  internal void TrackLoadFailedBySaveToBuffer()
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Save|ToBuffer", 0);

  internal void TrackSaveFailedByError(
    IC_Result argIcResult, ulong argFileSize, bool argRecompressMask)
    => UserAnalyticsMonitor.TrackFeature(
      "MaskFail|Save|SaveLinkedMaskListAsBuffer", ToJson(
      [
        new KeyValuePair<string, string>("Result", $"{argIcResult}"),
        new KeyValuePair<string, string>("FileSize", $"{argFileSize}"),
        new KeyValuePair<string, string>("RecompressMask", $"{argRecompressMask}"),
      ]));

  internal void TrackSaveFailedByUnauthorizedAccess()
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Save|UnauthorizedAccess", 0);

  /// <summary>
  /// The payload is only the recompress flag as text, "True" or "False".
  /// </summary>
  internal void TrackSaveWarningByPathInProgress(bool argRecompressMask)
    => UserAnalyticsMonitor.TrackFeature(
      "MaskWarning|Save|PathInProgress", $"{argRecompressMask}");

  internal void TrackSaveFailedByInvalidMask(ulong argFileSize, bool argRecompressMask)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Save|InvalidMask", ToJson(
      [
        new KeyValuePair<string, string>("FileSize", $"{argFileSize}"),
        new KeyValuePair<string, string>("RecompressMask", $"{argRecompressMask}"),
      ]));

  internal void TrackSaveFailedByMaskFromExternalProcess()
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Save|MaskFromExternalProcess", 0);

  internal void TrackSaveFailedBySetNextMask(string argCaller, IC_Result argIcResult)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Save|CouldNotSetNext", ToJson(
      new KeyValuePair<string, string>("Caller", $"{argCaller}"),
      new KeyValuePair<string, string>("Result", $"{argIcResult}")));

  internal void TrackSaveFailedByException(
    string argCaller, Exception argException, string argOtherDetails = "")
    => TrackException(c_saveFailedKey, argCaller, argException, argOtherDetails);

  /// <summary>
  /// Guids are comma-joined, e.g. two guids give "g1,g2"; an empty array gives an empty string.
  /// </summary>
  internal void TrackSaveFailedByDuplicateVariantMasks(bool argIsPackageFile, Guid[] argMaskGuids)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Save|DuplicateVariantMasks", ToJson(
      [
        new KeyValuePair<string, string>("IsPackage", $"{argIsPackageFile}"),
        new KeyValuePair<string, string>("Masks", $"{string.Join(",", argMaskGuids)}")
      ]));

  /// <summary>
  /// Same shape as the duplicate-variant report, under its own event name.
  /// </summary>
  internal void TrackSaveFailedByDuplicateImageMasks(bool argIsPackageFile, Guid[] argMaskGuids)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Save|DuplicateImageMasks", ToJson(
      [
        new KeyValuePair<string, string>("IsPackage", $"{argIsPackageFile}"),
        new KeyValuePair<string, string>("Masks", $"{string.Join(",", argMaskGuids)}")
      ]));

  #endregion

  #region Brushing

  /// <summary>
  /// A null mask type is sent as "NULL". Operation records the runtime type name, so argOperation
  /// must not be null.
  /// </summary>
  internal void TrackBrushingFailedByPerformDrawingOperations(
    IC_MaskCoverType? argMaskType,
    bool argIsPathDrawingInProgress,
    bool argIsAutomasking,
    bool argIsMagicbrushing,
    IMaskDrawingAction argOperation)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Brushing|PerformDrawingOperations", ToJson(
      [
        new KeyValuePair<string, string>("MaskType", argMaskType?.ToString() ?? "NULL"),
        new KeyValuePair<string, string>("IsPathDrawingInProgress", $"{argIsPathDrawingInProgress}"),
        new KeyValuePair<string, string>("IsAutoMasking", $"{argIsAutomasking}"),
        new KeyValuePair<string, string>("IsMagicBrushing", $"{argIsMagicbrushing}"),
        new KeyValuePair<string, string>("Operation", $"{argOperation.GetType()}")
      ]));

  /// <summary>
  /// Records the result with the brush mode and airbrush flag.
  /// </summary>
  internal void TrackBrushingFailedByBeginPath(
    IC_Result argIcResult,
    IC_BrushMode argBrushMode,
    bool argAirBrushEnabled
  ) => UserAnalyticsMonitor.TrackFeature(
    "MaskFail|Brushing|BeginPath", ToJson(
    [
      new KeyValuePair<string, string>("Result", $"{argIcResult}"),
      new KeyValuePair<string, string>("BrushMode", $"{argBrushMode}"),
      new KeyValuePair<string, string>("AirBrushEnabled", $"{argAirBrushEnabled}"),
    ]));

  internal void TrackBrushingFailedByDrawPath(IC_Result argIcResult, bool argDoCreateNewPath)
    => UserAnalyticsMonitor.TrackFeature(
      "MaskFail|Brushing|DrawPath", ToJson(
      [
        new KeyValuePair<string, string>("Result", $"{argIcResult}"),
        new KeyValuePair<string, string>("DoCreateNewPath", $"{argDoCreateNewPath}"),
      ]));

  internal void TrackBrushingFailedByEndPath(
    IC_Result argIcResult,
    bool argIsAutoMasking,
    bool argIsMagicBrushing)
    => UserAnalyticsMonitor.TrackFeature(
      "MaskFail|Brushing|EndPath", ToJson(
      [
        new KeyValuePair<string, string>("Result", $"{argIcResult}"),
        new KeyValuePair<string, string>("IsAutoMasking", $"{argIsAutoMasking}"),
        new KeyValuePair<string, string>("IsMagicBrushing", $"{argIsMagicBrushing}"),
      ]));

  /// <summary>
  /// Scale uses two decimals, e.g. 0.5 becomes "0.50", and points go through Format. Both use the
  /// current culture, so the decimal separator can vary between machines.
  /// </summary>
  internal void TrackRadialSetMaskGeneratingParameters(
    IC_Result argIcResult,
    IC_ParametricMaskFillOptions argFill,
    float argInnerScale,
    IC_POINTF argCenter,
    IC_POINTF argLocus0,
    IC_POINTF argLocus1)
    => UserAnalyticsMonitor.TrackFeature(
      "MaskFail|Brushing|RadialSetMask", ToJson(
      [
        new KeyValuePair<string, string>("Res", $"{argIcResult}"),
        new KeyValuePair<string, string>("Fill", $"{argFill}"),
        new KeyValuePair<string, string>("Scale", $"{argInnerScale:0.00}"),
        new KeyValuePair<string, string>("Center", Format(argCenter)),
        new KeyValuePair<string, string>("Loc0", Format(argLocus0)),
        new KeyValuePair<string, string>("Loc1", Format(argLocus1)),
      ]));

  #endregion

  #region Editing

  /// <summary>
  /// Sends the operation name as plain text rather than JSON.
  /// </summary>
  internal void TrackEditFailedByInvalidInputMask(string argOperationNameForLogging)
    => UserAnalyticsMonitor.TrackFeature(
      "MaskFail|Edit|InvalidInputMask", argOperationNameForLogging);

  /// <summary>
  /// Records the flag under "OnlyAffectMainMask" together with the operation name and native
  /// result.
  /// </summary>
  internal void TrackEditFailedByExtractSubMasks(
    string argOperationNameForLogging, bool argAffectMainMaskIfNoSubmaskSelected, IC_Result argIcResult)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Edit|ExtractSubMasks", ToJson(
      new KeyValuePair<string, string>("Operation", argOperationNameForLogging),
      new KeyValuePair<string, string>("OnlyAffectMainMask", $"{argAffectMainMaskIfNoSubmaskSelected}"),
      new KeyValuePair<string, string>("Result", $"{argIcResult}")));

  internal void TrackEditFailedByCombineSubMasks(string argOperationNameForLogging, IC_Result argIcResult)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Edit|CombineSubMasks", ToJson(
      new KeyValuePair<string, string>("Operation", argOperationNameForLogging),
      new KeyValuePair<string, string>("Result", $"{argIcResult}")));

  internal void TrackEditFailedByCallbackOperationFailed(string argOperationNameForLogging, IC_Result argIcResult)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Edit|CallbackOperationFailed", ToJson([
      new KeyValuePair<string, string>("Operation", argOperationNameForLogging),
      new KeyValuePair<string, string>("Result", $"{argIcResult}"),
    ]));

  internal void TrackEditFailedByCallbackOperationInvalidMask(string argOperationNameForLogging)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Edit|CallbackOperationInvalidMask", argOperationNameForLogging);

  /// <summary>
  /// The caller goes through Format, so null becomes "NULL"; the bool text is never null.
  /// </summary>
  internal void TrackEditFailedByCloneLayerWhileDrawingBufferNotEmpty(string argCaller, bool argIsDrawingInProgress)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Edit|CloneLayerWhileDrawingBufferNotEmpty",
      ToJson(
        new KeyValuePair<string, string>("Caller", Format(argCaller)),
        new KeyValuePair<string, string>("IsDrawingInProgress", Format(argIsDrawingInProgress.ToString()))
      ));

  /// <summary>
  /// A warning, not a failure; the caller name is sent as plain text.
  /// </summary>
  internal void TrackEditWarningByCloneWhileDrawInProgress(string argCaller)
    => UserAnalyticsMonitor.TrackFeature("MaskWarning|Edit|CloneWhileDrawInProgress", argCaller);

  /// <summary>
  /// Format maps a null mask type or caller to "NULL".
  /// </summary>
  internal void TrackEditFailedByCloneHandleWasNull(string argCaller, IC_MaskCoverType? argMaskType)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Edit|CloneHandleWasNull",
      ToJson(new KeyValuePair<string, string>("Caller", Format(argCaller)),
        new KeyValuePair<string, string>("MaskType", Format(argMaskType))));

  /// <summary>
  /// Mask type defaults to null, which is sent as "NULL"; CloneWithLogging relies on that default.
  /// </summary>
  internal void TrackEditFailedByCloneFailed(string argCaller, IC_MaskCoverType? argMaskType = null)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Edit|CloneFailed",
      ToJson(new KeyValuePair<string, string>("Caller", Format(argCaller)),
        new KeyValuePair<string, string>("MaskType", Format(argMaskType))));

  internal void TrackEditFailedByCloneInvalid(string argCaller, IC_MaskCoverType? argMaskType = null)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Edit|CloneInvalid",
      ToJson(new KeyValuePair<string, string>("Caller", Format(argCaller)),
        new KeyValuePair<string, string>("MaskType", Format(argMaskType))));

  /// <summary>
  /// Sends at most the first 30 characters, e.g. a 50-character message is cut to 30, while "abc"
  /// is sent whole. The message must not be null.
  /// </summary>
  internal void TrackEditFailedBySwapMaskToDiskToFreeMemory(string argErrorMessage)
    => UserAnalyticsMonitor.TrackFeature(
      "MaskFail|Edit|SwapMaskToDiskToFreeMemoroy", argErrorMessage[0..Math.Min(30, argErrorMessage.Length)]);

  internal void TrackEditFailedByException(string argCaller, Exception argException, string argOtherDetails = "")
    => TrackException(c_editFailedKey, argCaller, argException, argOtherDetails);

  #endregion

  #region Serialization

  /// <summary>
  /// Only the exception message is sent, without type or stack.
  /// </summary>
  internal void TrackSerializationFailedByDeserializingLayers(Exception argException)
    => UserAnalyticsMonitor.TrackFeature("MaskFail|Serialization|DeserializingLayers", $"{argException.Message}");

  internal void TrackSerializationFailedByDeserializingLayer(Exception argException)
    => UserAnalyticsMonitor.TrackFeature(
      "MaskFail|Serialization|DeserializingLayer", $"{argException.Message}");

  internal void TrackSerializationFailedBySerializingLayers(Exception argException)
    => UserAnalyticsMonitor.TrackFeature(
      "MaskFail|Serialization|SerializingLayers", $"{argException.Message}");

  internal void TrackSerializationFailedBySerializingLayerProperties(Exception argException)
    => UserAnalyticsMonitor.TrackFeature(
      "MaskFail|Serialization|SerializingLayerProperties", $"{argException.Message}");

  internal void TrackSerializationFailedBySerializingLayerMask(Exception argException)
    => UserAnalyticsMonitor.TrackFeature(
      "MaskFail|Serialization|SerializingLayerMask", $"{argException.Message}");

  #endregion

  #region Helper

  /// <summary>
  /// Event name is the category prefix plus "|Exception". Only the exception's type is recorded,
  /// not its message; optional details default to an empty string.
  /// </summary>
  private void TrackException(
    string argKey, string argCaller, Exception argException, string argOtherDetails = "")
    => UserAnalyticsMonitor.TrackFeature($"{argKey}|Exception", ToJson(
      [
        new KeyValuePair<string, string>("Caller", $"{argCaller}"),
        new KeyValuePair<string, string>("Other", $"{argOtherDetails}"),
        new KeyValuePair<string, string>("ErrorType", $"{argException.GetType()}")
      ]));

  /// <summary>
  /// Joins pairs into quoted key/value text, e.g. ("A","1"),("B","2") gives { "A": "1", "B": "2" }.
  /// The first flag places ", " before all pairs but the first. With no pairs the result is "{  }".
  /// Keys and values are inserted as given, without escaping.
  /// </summary>
  private static string ToJson(params KeyValuePair<string, string>[] argValuePairs)
  {
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append("{ ");
    bool first = true;
    foreach (KeyValuePair<string, string> pair in argValuePairs)
    {
      if (!first)
      {
        stringBuilder.Append(", ");
      }

      stringBuilder.Append("\"" + pair.Key + "\": \"" + pair.Value + "\"");
      first = false;
    }

    stringBuilder.Append(" }");
    return stringBuilder.ToString();
  }

  /// <summary>
  /// Maps a null string to "NULL" so the detail value is never empty for a missing caller.
  /// </summary>
  private static string Format(string? argString) => argString ?? "NULL";

  /// <summary>
  /// Maps a null mask type to "NULL", otherwise to the enum name.
  /// </summary>
  private static string Format(IC_MaskCoverType? argMaskType) => argMaskType?.ToString() ?? "NULL";

  /// <summary>
  /// Formats a point as x,y with two decimals each, e.g. (1, 2.5) gives "1.00,2.50" under a culture
  /// that uses a dot.
  /// </summary>
  private static string Format(IC_POINTF argPoint) => $"{argPoint.x:0.00},{argPoint.y:0.00}";

  #endregion
}

internal static class MaskAnalyticsReporterExtensions
{
  /// <summary>
  /// The compiler fills argCaller with the calling member's name. The clone is returned in every
  /// case, including null or invalid, so callers still need to check it. Reports are sent without a
  /// mask type, which appears as "NULL", and an explicit null caller becomes an empty string.
  /// </summary>
  internal static LocalAdjustmentsMaskHandle CloneWithLogging(
    this LocalAdjustmentsMaskHandle argHandle, [CallerMemberName] string? argCaller = null)
  {
    LocalAdjustmentsMaskHandle clone = argHandle.Clone();
    // A null clone and an invalid clone are reported as separate events, so the two can be told
    // apart.
    if (clone is null)
    {
      MaskAnalyticsReporter.Instance.TrackEditFailedByCloneFailed(argCaller ?? "");
    }
    else if (clone.IsInvalid)
    {
      MaskAnalyticsReporter.Instance.TrackEditFailedByCloneInvalid(argCaller ?? "");
    }
    return clone;
  }
}
