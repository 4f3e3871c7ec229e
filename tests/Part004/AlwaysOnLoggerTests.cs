/*
 * Checks the always-on logger's log folder and its purge. With XDG_DATA_HOME pointed at a scratch
 * folder, the test seeds the adfdi-logs folder with three 5 MB old logs and one unrelated file. It
 * then enables the logger and confirms that an entry reaches the single new log. Finally it purges
 * and checks which files remain.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal;
using Xunit;

namespace Tests.Part004
{
    public class AlwaysOnLoggerTests
    {
        [Fact]
        public void EnableLogsUnderTempAndPurgeDeletesOldestKeepingThree()
        {
            // with no stored TEMP/TMP the logger falls back to a temp folder under the local application data
            var home = Path.Combine(Path.GetTempPath(), "part004-" + Guid.NewGuid().ToString("N"));
            var saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            try
            {
                var dir = Path.Combine(home, "temp", "oracle", "adfdi-logs");
                Directory.CreateDirectory(dir);
                var old = new string[3];
                for (var i = 0; i < old.Length; i++)
                {
                    old[i] = Path.Combine(dir, "adfdi-log-old" + i + ".txt");
                    // 5 MB each, so the three old logs and the new one push the folder over the
                    // size that triggers deletion.
                    File.WriteAllBytes(old[i], new byte[5 * 1024 * 1024]);
                    // The pause gives each file a distinct timestamp, so old[0] is clearly the
                    // oldest.
                    Thread.Sleep(50);
                }
                var other = Path.Combine(dir, "other.txt");
                // This name does not match the log pattern, and the purge must leave it alone.
                File.WriteAllBytes(other, new byte[1]);

                var logger = new AdfdiAlwaysOnLogger();
                logger.Enable();
                Logger.CommonLogger.LogInfo("part004 entry");
                // Single fails unless exactly one file matches adfdi-log-2*, which none of the
                // seeded old logs do.
                var current = Directory.GetFiles(dir, "adfdi-log-2*.txt").Single();
                using (var reader = new StreamReader(new FileStream(current, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    Assert.Contains("part004 entry", reader.ReadToEnd());
                }

                // 15 MB in four files: the oldest goes, the last three (with the current log) stay
                logger.PurgeLogFiles();

                Assert.False(File.Exists(old[0]));
                Assert.True(File.Exists(old[1]) && File.Exists(old[2]) && File.Exists(current) && File.Exists(other));
            }
            finally
            {
                // The saved value is restored even when null, which removes the variable.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
                Directory.Delete(home, true);
            }
        }
    }
}
