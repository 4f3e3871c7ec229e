/*
 * Reads and writes registry values, mostly under the current user's hive, for per-user settings.
 * Every public method opens its sub key for a single operation. It closes the key in a finally
 * block through SafeCloseKey, so no handle outlives a call. Failures are reported through the
 * return value: reads give null or false, writes give false, and the cause goes to the common
 * logger at verbose level. Reads open keys read-only and never create them. Writes go through
 * OpenSubKey, which creates a missing sub key before writing.
 */
using System;
using Microsoft.Win32;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common.win32
{
  /// <summary>
  /// Utilities to access Windows Registry
  /// </summary>
  public static class RegistryUtils
  {
    /// <summary>
    /// Get registry value from CurrentUser
    /// </summary>
    /// <param name="subKey">sub key</param>
    /// <param name="valueName">value name</param>
    /// <returns>value</returns>
    public static Object GetCurrentUserRegistryValue(String subKey, String valueName)
    {
      return GetRegistryValue(Registry.CurrentUser, subKey, valueName);
    }

    /// <summary>
    /// Get registry value
    /// </summary>
    /// <param name="rootKey">root key</param>
    /// <param name="subKey">sub key</param>
    /// <param name="valueName">value name</param>
    /// <returns>value</returns>
    public static Object GetRegistryValue(RegistryKey rootKey, String subKey, String valueName)
    {
      // A null result covers a missing sub key, a missing value name and an exception alike, so
      // callers cannot tell these cases apart.
      Object value = null;
      RegistryKey currentUserRegKey = null;
      String fullRegPath = String.Empty;
      try
      {
        // The full path is only formatted when verbose logging is on. Otherwise it stays empty,
        // which does no harm because LogVerbose then writes nothing.
        if (Logger.CommonLogger.IsVerbose)
        {
          fullRegPath = String.Format("{0}\\{1}", rootKey, subKey);
        }
        // The single-argument OpenSubKey opens the key read-only and returns null rather than
        // creating a missing key.
        currentUserRegKey = rootKey.OpenSubKey(subKey);
        if (currentUserRegKey != null)
        {
          value = currentUserRegKey.GetValue(valueName);
          if (Logger.CommonLogger.IsVerbose)
          {
            if (value != null)
            {
              Logger.CommonLogger.LogVerbose("Got registry value: {0} for {1} at {2}", value, valueName, fullRegPath);
            }
            else
            {
              Logger.CommonLogger.LogVerbose("Did not find registry value for {0} at {1}", valueName, fullRegPath);
            }
          }
        }
        else
        {
          // LogVerbose filters on the verbose level itself, so this line only writes when
          // fullRegPath was actually built above.
          Logger.CommonLogger.LogVerbose("Unable to find/open registry subkey: {0}", fullRegPath);
        }
      }
      catch (Exception ex)
      {
        Logger.CommonLogger.LogVerbose(ex, "Unexpected exception getting registry value at: {0}", fullRegPath);
        // An exception thrown while logging after a successful read also ends up here, so any
        // value already read is discarded.
        value = null;
      }
      finally
      {
        SafeCloseKey(currentUserRegKey);
      }
      return value;
    }

    /// <summary>
    /// Try to get value from CurrentUser registry
    /// </summary>
    /// <param name="subKeyName">sub key</param>
    /// <param name="itemName">item name</param>
    /// <param name="value">value</param>
    /// <returns>true if succeeded, false otherwise</returns>
    public static bool TryGetCurrentUserRegistryValue(String subKeyName, String itemName, out Object value)
    {
      RegistryKey subKey = null;
      try
      {
        // Passing false opens the key read-only, and a missing key is never created.
        subKey = Registry.CurrentUser.OpenSubKey(subKeyName, false);
        if (subKey == null)
        {
          Logger.CommonLogger.LogVerbose("Failed to open CurrentUser registry sub key {0} for reading", subKeyName);
          value = null;
          return false;
        }
        value = subKey.GetValue(itemName);
        // A present value name gives true. An absent name gives false with a null value, just as a
        // missing key does.
        return (value != null);
      }
      catch (Exception e)
      {
        Logger.CommonLogger.LogVerbose(e, "Failed to read CurrentUser registry sub key {0}, item {1}", subKeyName, itemName);
        value = null;
        return false;
      }
      finally
      {
        SafeCloseKey(subKey);
      }
    }

    /// <summary>
    /// Set value to registry
    /// </summary>
    /// <param name="subKeyName">sub key</param>
    /// <param name="itemName">item name</param>
    /// <param name="value">value</param>
    /// <returns>true if succeeded, false otherwise</returns>
    public static bool SetCurrentUserRegistryValue(String subKeyName, String itemName, Object value)
    {
      return SetRegistryValue(Registry.CurrentUser, subKeyName, itemName, value);
    }

    #region Private methods
    /// <summary>
    /// Safe close key
    /// </summary>
    /// <param name="key">key</param>
    private static void SafeCloseKey(RegistryKey key)
    {
      // The finally blocks call this even when opening failed, so a null key must be accepted and
      // ignored.
      if (null == key)
      {
        return;
      }
      try
      {
        key.Close();
      }
      catch (Exception e)
      {
        // This nested try keeps a logging failure from escaping the finally block that called
        // SafeCloseKey, where it would replace the caller's result or original exception.
        try
        {
          Logger.CommonLogger.LogVerbose(e, "Unexpected exception while closing registry key: " + key);
        }
        catch
        {
          // swallow if all got messed up in logging
        }
      }
    }

    /// <summary>
    /// Set value to registry
    /// </summary>
    /// <param name="rootKey">root key</param>
    /// <param name="subKeyName">sub key</param>
    /// <param name="itemName">item name</param>
    /// <param name="value">value</param>
    /// <returns>true if succeeded, false otherwise</returns>
    private static bool SetRegistryValue(RegistryKey rootKey, String subKeyName, String itemName, Object value)
    {
      RegistryKey subKey = null;
      try
      {
        // The key is opened for writing and created if missing, so a first-time write builds the
        // whole sub key path.
        subKey = OpenSubKey(rootKey, subKeyName, true, true);
        if (subKey == null)
        {
          return false;
        }
        subKey.SetValue(itemName, value);
        // Flush forces the change into the registry before true is reported.
        subKey.Flush();
        return true;
      }
      catch (Exception e)
      {
        Logger.CommonLogger.LogVerbose(e, "Failed to write registry sub key {0}\\{1}, item: {2}", rootKey, subKeyName, itemName);
        return false;
      }
      finally
      {
        SafeCloseKey(subKey);
      }
    }

    /// <summary>
    /// Open registry sub key
    /// </summary>
    /// <param name="rootKey">root key</param>
    /// <param name="subKeyName">sub key name</param>
    /// <param name="forWriting">for writing </param>
    /// <param name="createIfMissing">create if missing</param>
    /// <returns>sub key</returns>
    private static RegistryKey OpenSubKey(RegistryKey rootKey, String subKeyName, bool forWriting, bool createIfMissing)
    {
      RegistryKey subKey = null;
      try
      {
        // The key is first opened with the requested access. CreateSubKey is only tried when this
        // returns null.
        subKey = rootKey.OpenSubKey(subKeyName, forWriting);
        if (subKey != null)
        {
          return subKey;
        }
        if (createIfMissing)
        {
          // CreateSubKey opens the new key for writing and also creates any missing intermediate
          // keys.
          subKey = rootKey.CreateSubKey(subKeyName, RegistryKeyPermissionCheck.Default);
          if (subKey == null)
          {
            Logger.CommonLogger.LogVerbose("Failed to open and create registry sub key {0}\\{1} for {2}", rootKey, subKeyName, forWriting ? "write" : "read");
            return null;
          }
        }
        else
        {
          Logger.CommonLogger.LogVerbose("Failed to open registry sub key {0}\\{1} for {2}", rootKey, subKeyName, forWriting ? "write" : "read");
          return null;
        }
      }
      catch (Exception e)
      {
        Logger.CommonLogger.LogVerbose(e, "Failed to open or create registry sub key {0}\\{1}", rootKey, subKeyName);
        return null;
      }
      // Only the create path reaches this line. An existing key returns earlier.
      return subKey;
    }
    #endregion // Private methods
  }
}
