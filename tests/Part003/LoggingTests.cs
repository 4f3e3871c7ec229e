/*
 * Checks where the Logger takes its level and output from. One test writes a configuration file
 * that sets a trace source's switch to Warning with a text-file listener and turns headless mode
 * on. It runs a MarshalByRefObject in a new AppDomain that uses that file, so the settings apply
 * only there. After the domain is unloaded, the log file must contain the warning and not the info
 * line. The other test sets per-source environment variables for a log file and a level. It checks
 * that the level name is matched regardless of case and that an unknown name gives Information.
 */
using System;
using System.IO;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using Xunit;

namespace Tests.Part003
{
    public class LoggingTests
    {
        /// <summary>
        /// string.Format fills {0} with the switch level and {1} with the log path, so the template
        /// must contain no other braces; the doubled quotes are escapes within the verbatim string.
        /// </summary>
        private const string ConfigTemplate = @"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <sectionGroup name=""oracle.adf.client.windows.common"">
      <section name=""ui"" type=""System.Configuration.DictionarySectionHandler, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"" />
    </sectionGroup>
  </configSections>
  <oracle.adf.client.windows.common>
    <ui><add key=""headless"" value=""TRUE"" /></ui>
  </oracle.adf.client.windows.common>
  <system.diagnostics>
    <sources>
      <source name=""part003-config"" switchValue=""{0}"">
        <listeners><add name=""file"" type=""System.Diagnostics.TextWriterTraceListener"" initializeData=""{1}"" /></listeners>
      </source>
    </sources>
  </system.diagnostics>
</configuration>";

        /// <summary>Runs the add-in's logging start-up inside a domain with its own configuration file.</summary>
        public sealed class ConfiguredDomain : MarshalByRefObject
        {
            /// <summary>
            /// Runs inside the configured domain. It reads the level flags before logging and
            /// writes one entry at each of two levels. It returns the flags together with the
            /// headless setting after ProcessUIPrefs.
            /// </summary>
            public string Run()
            {
                var logger = new Logger("part003-config");
                // With switchValue Warning, this is "True/False".
                string levels = logger.IsWarning + "/" + logger.IsInfo;
                logger.LogWarning("warned {0}", 7);
                logger.LogInfo("not logged");
                // ProcessUIPrefs reads the ui section, whose headless key is TRUE, so Enabled then
                // reports True.
                MsgUtils.ProcessUIPrefs();
                return levels + "|" + ClientInfo.Instance.Headless.Enabled;
            }
        }

        [Fact]
        public void LevelListenersAndHeadlessComeFromConfiguration()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part003-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string config = Path.Combine(dir, "app.config");
            string log = Path.Combine(dir, "config.log");
            File.WriteAllText(config, string.Format(ConfigTemplate, "Warning", log));
            // ApplicationBase is the test's output folder so the new domain can load this
            // assembly; ConfigurationFile gives it the generated settings.
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("part003-config", null, setup);
            try
            {
                // Created by assembly and type name in the other domain, the object comes back as
                // a proxy, so Run executes under that domain's configuration.
                var runner = (ConfiguredDomain)domain.CreateInstanceAndUnwrap(typeof(ConfiguredDomain).Assembly.FullName, typeof(ConfiguredDomain).FullName);
                Assert.Equal("True/False|True", runner.Run());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
            string text = File.ReadAllText(log);
            Assert.Contains("warned 7", text);
            Assert.DoesNotContain("not logged", text);
        }

        [Fact]
        public void FileAndLevelComeFromTheEnvironment()
        {
            // The variables are named after the logger's source name plus -file and -level.
            string file = Path.Combine(Path.GetTempPath(), "part003-env-" + Guid.NewGuid().ToString("N") + ".xml");
            Environment.SetEnvironmentVariable("part003-env-file", file);
            // The mixed-case "wARning" still selects the Warning level.
            Environment.SetEnvironmentVariable("part003-env-level", "wARning");
            Environment.SetEnvironmentVariable("part003-env2-file", file + ".2");
            // "debug" is not a level name the logger knows.
            Environment.SetEnvironmentVariable("part003-env2-level", "debug");
            try
            {
                var logger = new Logger("part003-env");
                Assert.True(logger.IsWarning);
                Assert.False(logger.IsInfo);
                logger.LogWarning("from the environment");
                // FileShare.ReadWrite lets the test read the file while the logger keeps it open
                // for writing.
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    Assert.Contains("from the environment", reader.ReadToEnd());
                }

                // an unknown level name falls back to Information
                var other = new Logger("part003-env2");
                Assert.True(other.IsInfo);
                Assert.False(other.IsVerbose);
            }
            finally
            {
                // Environment variables are process-wide, so they are cleared even when an
                // assertion fails.
                Environment.SetEnvironmentVariable("part003-env-file", null);
                Environment.SetEnvironmentVariable("part003-env-level", null);
                Environment.SetEnvironmentVariable("part003-env2-file", null);
                Environment.SetEnvironmentVariable("part003-env2-level", null);
            }
        }
    }
}
