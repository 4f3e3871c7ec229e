/*
 * Holds per-user runtime preferences backed by the shared user settings store: an upgrade prompt
 * suppression date, a flag for whether the button conversion notice was shown, and an upload
 * request time in seconds. All access goes through the single static instance. The suppression
 * date and the upload time are read from the store on first use and kept in fields. A write
 * updates the field, then sets and saves the store. Errors reading or writing the store are logged
 * and answered with a fallback value instead of propagating.
 */
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.runtime.res;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary>
  /// Allows access to user applied preferences for the Runtime
  /// </summary>
  internal sealed class RuntimeUserSettings
  {
    /// <summary>
    /// Gets the singleton instance
    /// </summary>
    internal static RuntimeUserSettings Instance
    {
      get { return s_instance; }
    }

    /// <summary>
    /// Determines whether the user has elected to suppress the upgrade prompt.
    /// </summary>
    /// <returns></returns>
    internal bool HasSuppressedUpgradePrompt()
    {
      // The prompt stays suppressed only while the stored date is strictly later than now; with no
      // stored date, the default DateTime is never later. A read or parse failure is logged and
      // treated as not suppressed.
      DateTime now = DateTime.UtcNow;

      try
      {
        DateTime suppressUntil = this.SuppressedUpgradePromptDateUTC;
        return suppressUntil.CompareTo(now) > 0;
      }
      catch (Exception ex)
      {
        AdfdiException parseException = new AdfdiException(StringHelper.SafeFormat("Unable to access property for suppressed upgrade prompt date"), ex);
        Logger.CommonLogger.LogWarning(parseException, RTResources.MsgWarningRuntimeUserSettingsIssue);
        return false;
      }
    }

    /// <summary>
    /// Suppresses the prompt until a specified date.
    /// </summary>
    /// <param name="expirationDate"></param>
    internal void SuppressUpgradePrompt(DateTime expirationDate)
    {
      DateTime extendedUntilUTC = expirationDate.ToUniversalTime();

      try
      {
        DateTime existingUntilUTC = this.SuppressedUpgradePromptDateUTC;
        // The suppression period can only be extended. A date earlier than the stored one is
        // logged and ignored, and an equal date is saved again.
        if (existingUntilUTC.CompareTo(extendedUntilUTC) > 0)
        {
          Logger.CommonLogger.LogVerbose("Ignoring attempt to suppress upgrade prompt for date: {0} earlier than the previous suppressed date: {1}", extendedUntilUTC, existingUntilUTC);
          return;
        }

        // The field is updated before persisting, so if saving fails the new date still applies
        // for this session but not after a restart.
        this.SuppressedUpgradePromptDateUTC = extendedUntilUTC;
        PersistSuppressUpgradePromptSetting();
      }
      catch (Exception ex)
      {
        AdfdiException parseException = new AdfdiException(StringHelper.SafeFormat("Unable to set value for property to version: {0}", extendedUntilUTC), ex);
        Logger.CommonLogger.LogWarning(parseException, RTResources.MsgWarningRuntimeUserSettingsIssue);
      }
    }

    /// <summary>
    /// This private ctor ensures that callers are using the Singelton instance for this non-static class 
    /// and supports our unit tests.
    /// </summary>
    private RuntimeUserSettings()
    { }

    /// <summary>
    /// Clears the cached date so the next read reloads it from the store; calls take effect only in
    /// builds defining DEBUG.
    /// </summary>
    [Conditional("DEBUG"), ExcludeFromCodeCoverage]
    private void Unload()
    {
      this.m_suppressedUpgradePromptDateUTC = null;
    }

    private void PersistSuppressUpgradePromptSetting()
    {
      string setting = CreateSuppressUpgradePromptSettingString();
      oracle.adf.client.windows.excel.common.UserSettings.Instance.Set(SuppressUpgradePromptSettingId, setting);
      oracle.adf.client.windows.excel.common.UserSettings.Instance.Save();
    }

    private static DateTime LoadSuppressedUpgradePromptDate()
    {
      DateTime untilUTC = new DateTime();

      // A missing or blank setting gives the default DateTime, which is earlier than any real
      // date. A value that does not parse throws, and the callers' catch blocks handle it.
      string setting = oracle.adf.client.windows.excel.common.UserSettings.Instance.Get(SuppressUpgradePromptSettingId);
      if (string.IsNullOrWhiteSpace(setting))
      {
        return untilUTC;
      }

      untilUTC = DateTime.Parse(setting, CultureInfo.InvariantCulture);
      return untilUTC;
    }

    /// <summary>
    /// preferences store as string format yyyy-MM-dd HH:mm:ss utc  
    /// items in store like this: runtime.versioncheck.SuppressUpgradePromptUntil=2018-09-24 16:52:37
    /// </summary>
    /// <returns></returns>
    private string CreateSuppressUpgradePromptSettingString()
    {
      StringBuilder prefStr = new StringBuilder();
      // Written with a 24-hour clock and no zone marker, in a form DateTime.Parse reads back in
      // LoadSuppressedUpgradePromptDate.
      prefStr.Append(this.SuppressedUpgradePromptDateUTC.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
      return prefStr.ToString();
    }

    /// <summary>
    /// Accesses the date time that when the upgrade prompt has been suppressed until. Returns the minimum value of no date is found in the user settings..
    /// </summary>
    private DateTime SuppressedUpgradePromptDateUTC
    {
      get 
      {
        // The date is loaded lazily and cached; if loading throws, the field stays null and the
        // next read tries again.
        if (this.m_suppressedUpgradePromptDateUTC == null)
        {
          this.m_suppressedUpgradePromptDateUTC = LoadSuppressedUpgradePromptDate();          
        }

        return this.m_suppressedUpgradePromptDateUTC.Value; 
      }
      set { this.m_suppressedUpgradePromptDateUTC = value; }
    }

    private DateTime? m_suppressedUpgradePromptDateUTC;

    private const string SuppressUpgradePromptSettingId = "runtime.versioncheck.SuppressUpgradePromptUntil";

    /// <summary>
    /// The key we store to know if the user has been notified about button conversions
    /// </summary>
    internal static bool UserNotifiedButtonConversion
    {
      get
      {
        try
        {
          string val = excel.common.UserSettings.Instance.Get(ButtonConversionNotifiedKey);
          // Only the text true, in any case, counts; a missing or other value means not yet
          // notified.
          return "true".Equals(val, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex)
        {
          Logger.CommonLogger.LogVerbose(ex, "Unexpected exception trying to read user preference: {0}", ButtonConversionNotifiedKey);
          // A failed read reports true, so a store error counts as already notified.
          return true;
        }
      }
      set
      {
        try
        {
          excel.common.UserSettings.Instance.Set(ButtonConversionNotifiedKey, value ? "true" : "false");
          excel.common.UserSettings.Instance.Save();
        }
        catch (Exception ex)
        {
          Logger.CommonLogger.LogVerbose(ex, "Unexpected exception trying to write user preference: {0}", ButtonConversionNotifiedKey);
        }
      }
    }
    private const string ButtonConversionNotifiedKey = "runtime.button.conversion.notified";


    /// <summary>
    /// Get the upload target request time for batching large updates to the server.
    /// </summary>
    internal int UploadTargetRequestTime
    {
      get
      {
        return this.GetUploadTargetRequestTime();
      }
    }

    private int m_uploadTargetRequestTime;
    private bool m_isUploadTargetRequestTimeSet;

    private int GetUploadTargetRequestTime()
    {
      if (m_isUploadTargetRequestTimeSet)
      {
        return m_uploadTargetRequestTime;
      }

      // The flag is set before the lookup, so the store is consulted once per instance even if it
      // fails or holds a bad value. Every later call returns the cached result.
      m_isUploadTargetRequestTimeSet = true;
      try
      {
        string setting = excel.common.UserSettings.Instance.Get(UploadTargetRequestTimeSettingId);
        // With no setting the value stays 0, the int default, and callers receive 0 as the time.
        if (string.IsNullOrWhiteSpace(setting))
        {
          // there is no setting in adfdi-user-settings.properties so just return the default
          return m_uploadTargetRequestTime;
        }

        int parsedValue;
        if (int.TryParse(setting, out parsedValue))
        {
          // Only positive values replace the stored time; zero, negatives and unparseable text are
          // logged and the time stays 0. For example, 30 gives 30 and -5 gives 0.
          if (parsedValue > 0)
          {
            Logger.CommonLogger.LogInfo("{0} seconds configured for user setting {1}", parsedValue, UploadTargetRequestTimeSettingId);
            m_uploadTargetRequestTime = parsedValue;
          }
          else
          {
            Logger.CommonLogger.LogWarning("integer value ({0}) for user setting {1} must be greater than zero", parsedValue, UploadTargetRequestTimeSettingId);
          }
        }
        else
        {
          Logger.CommonLogger.LogWarning("unable to parse value ({0}) as an integer for user setting {1}", setting, UploadTargetRequestTimeSettingId);
        }
      }
      catch (Exception e)
      {
        Logger.CommonLogger.LogWarning(e, "unable to lookup user setting {0}", UploadTargetRequestTimeSettingId);
      }

      return m_uploadTargetRequestTime;
    }

    private const string UploadTargetRequestTimeSettingId = "runtime.upload.TargetRequestTimeSeconds";

    /// <summary>
    /// Singelton instance of <see cref="RuntimeUserSettings"/>
    /// </summary>
    private static readonly RuntimeUserSettings s_instance = new RuntimeUserSettings();
  }
}
