/*
 * Checks message formatting in three places. Log entries go through a listener that writes to a
 * StringWriter, and numbered exceptions join the code and the formatted text. In headless mode,
 * reported errors and handler exceptions are queued for a dump instead of being shown, while
 * warnings are not queued.
 */
using System;
using System.Diagnostics;
using System.IO;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using Xunit;

namespace Tests.Part003
{
    public class MessageTests
    {
        [Fact]
        public void LogEntriesFormatArgumentsOnlyWhenGivenAndNeverThrow()
        {
            var writer = new StringWriter();
            var logger = new Logger("part003-format");
            // The listener is added at Warning level so every entry below can be read back from
            // writer.
            logger.AddListener(new TextWriterTraceListener(writer), SourceLevels.Warning);

            // With an argument, {{set}} unescapes to {set}.
            logger.LogWarning("value {0} of {{set}}", 3);
            // Without arguments the text is not formatted, so single braces stay as written.
            logger.LogWarning("literal {braces} kept");
            // Index 1 is past the single argument, yet the entry is written as is instead of
            // throwing.
            logger.LogWarning("missing {1}", 3);
            // The exception's message is written along with the entry text.
            logger.LogError(new InvalidOperationException("inner cause"), "failed");

            string text = writer.ToString();
            Assert.Contains("value 3 of {set}", text);
            Assert.Contains("literal {braces} kept", text);
            Assert.Contains("missing {1}", text);
            Assert.Contains("failed", text);
            Assert.Contains("inner cause", text);
        }

        [Fact]
        public void NumberedErrorCarriesCodeAndFormattedText()
        {
            var inner = new IOException("disk");
            var error = new XmrException("ADFDI-00110", "Element {0} is empty", inner, "Row");
            // The code, a colon and the text formatted with "Row" make up the message, and the
            // inner exception is kept.
            Assert.Equal("ADFDI-00110: Element Row is empty", error.Message);
            Assert.Same(inner, error.InnerException);
            // With no format arguments after the null inner exception, {0} is kept literally.
            Assert.Equal("ADFDI-00111: Text {0}", new XmrException("ADFDI-00111", "Text {0}", null).Message);
        }

        [Fact]
        public void HeadlessErrorReportsAreQueuedWithDetailsInsteadOfShown()
        {
            var headless = ClientInfo.Instance.Headless;
            headless.Enabled = true;
            try
            {
                MsgUtils.ReportError("Upload failed", new InvalidOperationException("row 4 locked"));
                MsgUtils.ReportWarning("only a warning");
                // The handler's exception is caught and queued in the headless dump like a
                // reported error.
                SafeEventHandler.Invoke(() => { throw new ArgumentException("handler broke"); });

                // Two entries: the reported error and the handler exception; the warning is not
                // counted.
                Assert.Equal(2, headless.ErrorCount);
                string dump = headless.GetErrorsDump();
                Assert.Contains("Upload failed", dump);
                Assert.Contains("row 4 locked", dump);
                Assert.Contains("handler broke", dump);
                Assert.DoesNotContain("only a warning", dump);
            }
            finally
            {
                // headless is a shared instance, so it is switched off again even when an
                // assertion fails.
                headless.Enabled = false;
            }
        }
    }
}
