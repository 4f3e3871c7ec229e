/*
 * Puts text into a page field, found by its id: on an HtmlDocument it sets the element's value
 * attribute, and for the embedded browser it gives one script call with the id and the text.
 * Missing elements and any exception are logged verbosely together with the text and swallowed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Windows.Forms;
using static oracle.adf.client.windows.common.logging.Logger;

namespace oracle.adf.client.windows.excel.runtime.automation
{
    [ExcludeFromCodeCoverage]
    internal class HeadlessTextEntry : HeadlessHtmlTask
    {
        private readonly string m_elementId;
        private readonly string m_value;

        internal HeadlessTextEntry(string p_elementId, string p_value)
        {
            m_elementId = p_elementId;
            // A null value becomes empty, so setting the attribute, logging and encoding never
            // receive null.
            m_value = p_value ?? string.Empty;
        }

        internal override void PerformTask(HtmlDocument p_document)
        {
            try
            {
                HtmlElement entryElement = FindElementById(p_document, m_elementId);
                if (entryElement != null)
                {
                    CommonLogger.LogInfo("Setting value in headless data entry. Element: {0}, value: {1}.",
                        new [] { entryElement.Id, m_value});
                    entryElement.SetAttribute("value",m_value);
                }
                else
                {
                    CommonLogger.LogVerbose("Could not find headless entry target element. Text: {0}", new string[]{m_value});
                }
            }
            catch (Exception ex)
            {
                CommonLogger.LogVerbose(ex, "Error occurred while trying to enter text in target element. Text: {0}",new string[]{m_value});
            }
        }

        internal override string ComputeWebView2Line()
        {
            // Both the id and the text are escaped so each stays inside its own single-quoted
            // literal.
            return $"setText_adfdi('{HttpUtility.JavaScriptStringEncode(m_elementId)}', '{HttpUtility.JavaScriptStringEncode(m_value)}');";
        }
    }
}
