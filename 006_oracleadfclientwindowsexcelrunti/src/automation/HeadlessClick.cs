/*
 * Clicks one page element, found by its id: on an HtmlDocument it finds the element and invokes
 * its click, and for the embedded browser it gives one script call carrying the id. A missing
 * element is only logged by the base lookup, and any exception is logged verbosely and swallowed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Windows.Forms;
using static oracle.adf.client.windows.common.logging.Logger;

namespace oracle.adf.client.windows.excel.runtime.automation
{
    [ExcludeFromCodeCoverage]
    internal class HeadlessClick : HeadlessHtmlTask
    {
        private readonly string m_elementId;

        /// <summary>
        ///   Constructor for use when there is no click handler bound to the target element.
        ///   It will be programmatically clicked to trigger whatever event the platform provides when a target element is clicked.
        /// </summary>
        /// <param name="p_elementId">The Id of the target element on which to click</param>
        internal HeadlessClick(string p_elementId)
        {
            m_elementId = p_elementId;
        }

        internal override void PerformTask(HtmlDocument p_document)
        {
            try
            {
                HtmlElement element = FindElementById(p_document,m_elementId);
                // When the lookup returns null it has already logged the miss, so the task quietly
                // does nothing.
                if (element != null)
                {
                    CommonLogger.LogInfo("Performing headless click on element. Id: {0}.",new string[]{element.Id});
                    element.InvokeMember("click");
                }
            }
            catch (Exception ex)
            {
                CommonLogger.LogVerbose(ex, "Error occurred on attempting to find or click on target Element.");
            }
        }
    
        internal override string ComputeWebView2Line()
        {
            // JavaScriptStringEncode escapes quotes and backslashes but adds no quotes itself, so
            // the id stays inside the single-quoted literal.
            return $"clickElement_adfdi('{HttpUtility.JavaScriptStringEncode(m_elementId)}');";
        }
    }
}
