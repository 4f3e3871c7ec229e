using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime
{
	/// <summary>
	/// WorkbookParameterManager manages the Workbook Level
	/// Parameters of a workbook, including discovery of 
	/// invalid parameter ids and retrieval of parameter values 
	/// set on the ExcelController.
	/// </summary>
	internal sealed class WorkbookParameterManager
	{
		private HashSet<string> m_workbookParameterSet;
		private ExcelController m_controller;

		/// <exception cref="ArgumentNullException">controller is null.</exception>
		internal WorkbookParameterManager(ExcelController controller)
		{
			if (controller == null)
				throw new ArgumentNullException("controller");
			m_controller = controller;

			Initialize();
		}

		/// <summary>
		/// Determines whether a Workbook Level Parameter is valid 
		/// and provides its value if there is one currently assigned.
		/// </summary>
		/// <param name="paramId">The workbook parameter id.</param>
		/// <param name="retVal">The assigned value, or null if there is none.</param>
		/// <returns>true if the parameter is valid and has an assigned value</returns>
		internal bool EvaluateWorkbookParameter(string paramId, out string retVal)
		{
			if (!FindWorkbookParameter(paramId))
			{
				Logger.CommonLogger.LogVerbose(
					StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorkbookParameterId, paramId));
				retVal = null;
				return false;
			}

			Dictionary<string, string> parameters = m_controller.StartupInfo.Parameters;
			if (parameters != null && parameters.TryGetValue(paramId, out retVal))
			{
				return true;
			}

			Logger.CommonLogger.LogVerbose("Worksheet parameter evaluation did not find workbook parameter: " + paramId);
			retVal = null;
			return false;
		}

		private bool FindWorkbookParameter(string paramName)
		{
			if (m_workbookParameterSet == null)
			{
				return false;
			}

			return m_workbookParameterSet.Contains(paramName);
		}

		private void Initialize()
		{
			List<WorkbookParameter> workbookParameters = m_controller.Settings.WorkbookParameters;

			if (workbookParameters != null && workbookParameters.Count > 0)
			{
				m_workbookParameterSet = new HashSet<string>();

				foreach (WorkbookParameter wbParam in workbookParameters)
				{
					m_workbookParameterSet.Add(wbParam.Parameter);
				}
			}
		}
	}
}
