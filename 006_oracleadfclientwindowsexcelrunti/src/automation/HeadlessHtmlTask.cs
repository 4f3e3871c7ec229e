/*
 * Base for headless page tasks: each subclass both acts on an HtmlDocument directly and renders
 * itself as one script line, and all share a lookup that logs a missing id and returns null rather
 * than throwing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using static oracle.adf.client.windows.common.logging.Logger;

namespace oracle.adf.client.windows.excel.runtime.automation
{
    [ExcludeFromCodeCoverage]
    internal abstract class HeadlessHtmlTask
    {
        internal abstract void PerformTask(HtmlDocument p_document);
        
        protected static HtmlElement FindElementById(HtmlDocument p_document, string p_elementId)
        {
            HtmlElement element = p_document.GetElementById(p_elementId);
            if (element == null)
            {
                CommonLogger.LogVerbose("Could not find target element with Id: {0}",new string[]{p_elementId});
            }
            return element;
        }

        internal abstract string ComputeWebView2Line();
    }
}
