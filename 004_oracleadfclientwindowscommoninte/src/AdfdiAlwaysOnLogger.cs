/*
 * Sends Information-level log entries to a new timestamped file in an adfdi-logs subfolder of the
 * user's temp directory, and keeps that folder from growing without bound. Enable picks the
 * directory and creates it if needed, registers an AdfdiFileLogTraceListener with the common
 * logger and sets the enabled flag. PurgeLogFiles does nothing until that flag is set. A purge
 * sums the sizes of all adfdi-log-*.txt files and, once the total reaches the limit, deletes the
 * oldest ones.
 */
namespace oracle.adf.client.windows.common_internal
{
  using oracle.adf.client.windows.common.logging;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using System.Linq;

  public sealed class AdfdiAlwaysOnLogger
  {
    /// <summary>
    /// 10 × 1024 × 1024 = 10,485,760 bytes; totals at or above this trigger deletion.
    /// </summary>
    private const int MaxLogFilesSize = 10 * 1024 * 1024;
    private bool m_enabled;

    private string LogFilePath { get; set; }

    /// <summary>
    /// Enables the always on adfdi logging.
    /// </summary>
    public void Enable()
    {
      // Each call gives a new file name stamped to the second, so each enabled session writes its
      // own file.
      string trustedPath = GetAdfdiLogFilePath();
      if (string.IsNullOrEmpty(trustedPath))
      {
        return; // cannot log without a valid file path
      }

      LogFilePath = trustedPath;

      Logger.CommonLogger.AddListener(new AdfdiFileLogTraceListener(LogFilePath), SourceLevels.Information);
      // The flag is set only after the listener is registered, so a failed path lookup also leaves
      // purging off.
      m_enabled = true;

      Logger.CommonLogger.LogVerbose("Enabled always on logging to file path: {0}", LogFilePath);
    }

    /// <summary>
    /// Purges the generated log files.
    /// </summary>
    public void PurgeLogFiles()
    {
      if (!m_enabled)
      {
        return; // nothing to do if not enabled
      }

      try
      {
        DateTime purgeStart = DateTime.Now;

        Logger.CommonLogger.LogVerbose("Purging log files");

        IEnumerable<FileInfo> logFiles = GetLogFiles();

        // if we're not over the size threshold, we don't have anything to do
        long combinedLogFilesSize = logFiles.Sum(file => file.Length);
        if (combinedLogFilesSize < MaxLogFilesSize)
        {
          Logger.CommonLogger.LogVerbose("Log files size below threshhold. Purge complete; elapsed: {0}", DateTime.Now - purgeStart);

          return;
        }

        // Any exception from listing, sizing, sorting or deleting the files lands in the catch
        // below and is logged, not passed on to the caller.
        ReduceFilesSizeBelowMax(logFiles, combinedLogFilesSize);

        Logger.CommonLogger.LogVerbose("Purge complete; elapsed: {0}", DateTime.Now - purgeStart);
      }
      catch (Exception ex)
      {
        // ignore - this is not a functional issue
        Logger.CommonLogger.LogVerbose(ex, "Unable to complete purge of log files.");
      }
    }

    /// <summary>
    /// Gets the log file path using the temporary directory environment variable.
    /// </summary>
    /// <returns>The valid log file path.</returns>
    private static string GetAdfdiLogFilePath()
    {
      string logFileName = string.Format("adfdi-log-{0}.txt", DateTime.Now.ToString("yyyy-MM-dd-HHmmss"));
      string adfdiLogDirTrustedPath;
      string userTrustedTempPath;

      // Uses the user-level and then the machine-level TEMP or TMP setting. If none is set, it
      // falls back to a temp folder under the local application data folder.
      if (!TryGetUserTempVar(out userTrustedTempPath))
      {
        Logger.CommonLogger.LogVerbose("Unable to get user and machine level temp and tmp environment variables");
        userTrustedTempPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "temp");
      }

      adfdiLogDirTrustedPath = System.IO.Path.Combine(userTrustedTempPath, "oracle", "adfdi-logs");

      try
      {
        if (!Directory.Exists(adfdiLogDirTrustedPath))
        {
          Directory.CreateDirectory(adfdiLogDirTrustedPath);
        }
      }
      catch (Exception ex)
      {
        try
        {
          Logger.CommonLogger.LogVerbose(ex, "Unable to obtain a file path for always on logging using the LocalApplicationData directory.");

          // If the chosen directory cannot be created, the second attempt uses the same subfolder
          // at the root of the drive that holds the system directory. If that also fails, null is
          // returned and Enable leaves logging off.
          adfdiLogDirTrustedPath = System.IO.Path.Combine(System.IO.Path.GetPathRoot(Environment.SystemDirectory), "oracle", "adfdi-logs");
          Directory.CreateDirectory(adfdiLogDirTrustedPath);
        }
        catch (Exception exc)
        {
          Logger.CommonLogger.LogVerbose(exc, "Unable to obtain a valid file path for always on logging using the system directory.");
          return null;
        }
      }

      return System.IO.Path.Combine(adfdiLogDirTrustedPath, logFileName);
    }

    /// <summary>
    /// Gets the user and machine environtment variable temp, or tmp
    /// </summary>
    /// <returns>Path</returns>
    private static bool TryGetUserTempVar(out string path)
    {
      // TEMP is preferred; TMP is read only when TEMP is unset or empty at both the user and the
      // machine level.
      path = GetEnvVars("temp");
      if (string.IsNullOrEmpty(path))
      {
        path = GetEnvVars("tmp");
        if (string.IsNullOrEmpty(path))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Gets all log files in the directory.
    /// </summary>
    /// <returns>Log files collection.</returns>
    private IEnumerable<FileInfo> GetLogFiles()
    {
      string filePattern = "adfdi-log-*.txt";

      DirectoryInfo logDirInfo = new DirectoryInfo(System.IO.Path.GetDirectoryName(LogFilePath));

      return logDirInfo.EnumerateFiles(filePattern, SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// Removes the files based on date, such that the log files size is below the threshold.
    /// </summary>
    /// <param name="logFiles">The log files to reduce.</param>
    /// <param name="filesSize">Total size of the log files.</param>
    private static void ReduceFilesSizeBelowMax(IEnumerable<FileInfo> logFiles, long filesSize)
    {
      // Files are sorted oldest first by creation time, so the newest ones, including the current
      // log, are the last candidates for deletion.
      IOrderedEnumerable<FileInfo> logFilesByDate = logFiles.OrderBy(file => file.CreationTime);

      int deleted = 0;

      // last three log files, including the current log against algorithm errors
      int deleteLimit = logFiles.Count() - 3;

      foreach (FileInfo file in logFilesByDate)
      {
        if (deleted >= deleteLimit)
        {
          return;
        }

        try
        {
          file.Delete();

          // decrement our remaining file total by what we just removed
          filesSize -= file.Length;

          // Stops as soon as the remaining total is under the limit. For example, 12 MB with a 3
          // MB oldest file leaves 9 MB after one deletion, and the loop ends.
          if (filesSize < MaxLogFilesSize)
          {
            return;
          }
        }
        catch (Exception err)
        {
          // swallow the exception, but log it
          Logger.CommonLogger.LogVerbose("Unable to delete file {0}. An exception occurred: {1}:{2}", file.Name, err.GetType().Name, err.Message);
        }
        finally
        {
          // Incremented in finally, so a file that could not be deleted still counts against
          // deleteLimit.
          deleted++;
        }
      }
    }

    /// <summary>
    /// Reads the stored user-level and machine-level values, not the current process environment,
    /// so a TEMP set only for this process is ignored.
    /// </summary>
    private static string GetEnvVars(string varName)
    {
      // first, check the user level
      string userLevelVariable = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.User);
      if (!string.IsNullOrEmpty(userLevelVariable))
      {
        return userLevelVariable;
      }

      // if not found, check the machine level
      return Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.Machine);
    }

    /// <summary>
    /// Allows tests to change the log file path
    /// </summary>
    [Conditional("DEBUG")]
    [ExcludeFromCodeCoverage]
    public void Enable(string filePath)
    {
      // Calls are compiled only into callers built with DEBUG. No listener is added here, so this
      // only points purging at the folder of filePath and turns purging on.
      LogFilePath = filePath;

      Directory.CreateDirectory(System.IO.Path.GetDirectoryName(LogFilePath));

      m_enabled = true;
    }
  }
}
