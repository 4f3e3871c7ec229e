using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.automation
{
    /// <summary>
    /// A headless task that clicks an <c>mdlp</c> row in the attached
    /// <c>AdfHtmlPanel</c>, if it has the same <c>_afrRK</c> value as the
    /// specified row index.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class HeadlessMdlpRowClick : HeadlessHtmlTask
    {
        /// <summary>
        /// The index of the row to click.
        /// </summary>
        private int m_rowIndex;

        /// <summary>
        /// Constructor. Clicks the row with the specified index.
        /// </summary>
        /// <param name="rowIndex">Index of the row.</param>
        internal HeadlessMdlpRowClick(int rowIndex) 
        {
            m_rowIndex = rowIndex;
        }

        /// <summary>
        /// Performs the click on the target <c>tr</c> element in the
        /// <c>HtmlDocument</c>.
        /// </summary>
        internal override void PerformTask(HtmlDocument document)
        {
            HtmlElement targetRow = FindTargetRow(document);
            if (targetRow != null)
            {
                Logger.CommonLogger.LogInfo(
                    "Performing headless click on element. Id: {0}.",
                    targetRow.Id);
                targetRow.InvokeMember("click");
            }
        }

        /// <summary>
        /// Composes a command line to send to the WebView2
        /// </summary>
        internal override string ComputeWebView2Line()
        {
            return string.Format("clickMdlpRow_adfdi({0});", m_rowIndex);
        }

        /// <summary>
        /// Finds the target <c>tr</c> element to be clicked in the
        /// <c>HtmlDocument</c>.
        /// </summary>
        /// <returns>
        /// The target <c>tr</c> element, or <c>null</c> if it cannot be found.
        /// </returns>
        private HtmlElement FindTargetRow(HtmlDocument document)
        {
            string rowIndexAsString = m_rowIndex.ToString();
            foreach (HtmlElement row in document.GetElementsByTagName("tr"))
            {
                if (rowIndexAsString.Equals(row.GetAttribute("_afrRK")))
                    return row;
            }
            Logger.CommonLogger.LogVerbose(
                "Could not find target element. Tag Name: {0}, Attr Name: {1}, Attr Val: {2}",
                "tr", "_afrRK", rowIndexAsString);
            return null;
        }
    }
}
