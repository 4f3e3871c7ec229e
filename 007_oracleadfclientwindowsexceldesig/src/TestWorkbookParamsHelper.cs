/*
 * Prompts for test values of the workbook's defined parameters, pre-filled from the startup info,
 * then writes the user's answers back into that startup info or clears them.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;

namespace oracle.adf.client.windows.excel.designtime
{
    /// <summary>
    /// Contains code for dealing with the workbook location parameters attribute.
    /// </summary>
    internal static class TestWorkbookParamsHelper
    {
        internal static bool TryGetParameterTestValues(WorkbookSettings settings, WorkbookStartupInfo startupInfo)
        {
            var parameters = settings.WorkbookParameters;
            // With no parameters defined, no dialog is shown and the call counts as success.
            if (parameters.Count == 0)
            {
                // no need to prompt; there are no workbook params defined.
                return true;
            }
            var map = new Dictionary<string, string>();
            var startupParams = startupInfo.Parameters;
            foreach (var param in parameters)
            {
                var paramName = param.Parameter;
                // Parameter names are deduplicated, so a name defined twice is prompted for once;
                // each starts with the startup value for that name, or with an empty string.
                if (!map.ContainsKey(paramName))
                {
                    string value;
                    if (startupParams != null && startupParams.TryGetValue(paramName, out value))
                        map.Add(paramName, value);
                    else
                        map.Add(paramName, string.Empty);
                }
            }
            var requestedParams = map.Count;
            using (var paramPrompt = new WorkbookParamsPrompt(map))
            {
                var dr = paramPrompt.ShowDialog();
                // On cancel the method returns false and startupInfo.Parameters is left as it was.
                if (!DialogResult.OK.Equals(dr))
                {
                    // canceled
                    Logger.CommonLogger.LogVerbose("Workbook param prompt cancelled by user");
                    return false;
                }
                startupInfo.Parameters = paramPrompt.WorkbookParamValues;
            }

            // A warning appears when the dialog returns fewer values than the number of distinct
            // names requested, for example 4 names but only 3 returned values.
            if (startupInfo.Parameters != null && startupInfo.Parameters.Count < requestedParams)
                MsgUtils.ReportWarning(DTResources.WorkbookParamsPromptTitle, DTResources.WorkbookParamsPromptLimitWarning);
            return true;
        }

        internal static void ClearParamsTestValues(WorkbookStartupInfo startupInfo)
        {
            // Replaces the collection with a new empty dictionary rather than clearing the
            // existing one.
            startupInfo.Parameters = new Dictionary<string, string>();
        }
    }
}
