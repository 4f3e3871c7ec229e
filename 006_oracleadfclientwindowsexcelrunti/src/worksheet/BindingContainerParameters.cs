using System;
using System.Collections.Generic;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.worksheet
{
	/// <summary>
	/// BindingContainerParameters manages the WorksheetParameters set on a RuntimeWorksheet, 
	/// and writing them to a BindingContainer (which is handled by the network layer)
	/// </summary>
	/// <remarks>
	/// Any WorkbookParameterExpressionParts of a WorksheetParameter's Value StringExpression,
	/// that have invalid Workbook Parameter names , will omit that entire parameter from the set sent to  
	/// the BindingContainer.  Other warning messages will be logged from within the RTExpressionPartWorkbook code.
	/// </remarks>
	internal sealed class BindingContainerParameters
	{
		private bool m_inBeforeListener;
		private Dictionary<String, RTStringExpression> m_bcParameters;
		private RuntimeWorksheet m_runtimeWorksheet;

		/// <summary>
		/// Constructor. Builds the set of RTVariables (Worksheet Parameters defined in the workbook CompDef)
		/// that transfer to the BindingContainer.
		/// </summary>
		/// <param name="runtimeWorksheet">The worksheet whose parameters are managed.</param>
		/// <exception cref="ArgumentNullException">runtimeWorksheet is null.</exception>
		internal BindingContainerParameters(RuntimeWorksheet runtimeWorksheet)
		{
			if (runtimeWorksheet == null)
				throw new ArgumentNullException("runtimeWorksheet");
			m_runtimeWorksheet = runtimeWorksheet;

			Initialize();
			Bind();
		}

		/// <summary>
		/// The number of variables currently in the set.
		/// </summary>
		/// <remarks>This will not include any WorksheetParameters whose Name was empty.</remarks>
		internal int Count {
			get { return m_bcParameters == null ? 0 : m_bcParameters.Count; }
		}

		/// <summary>
		/// Evaluates each expression for each WorksheetParameter, and places it in the BindingContainer.
		/// </summary>
		/// <remarks>Any WorksheetParameter whose StringExpression evaluates to an invalid value,
		/// will not be placed in the BindingContainer.  WorksheetParameters whose Name was empty, will
		/// not be included in this set.
		/// </remarks>
		/// <param name="bc">The BindingContainer that receives the parameters.</param>
		internal void SetParamsOnBindingContainer(BindingContainer bc)
		{
			if (m_bcParameters == null || m_bcParameters.Count <= 0)
			{
				return;
			}

			foreach (KeyValuePair<String, RTStringExpression> aParam in m_bcParameters)
			{
				String name = aParam.Key;
				RTStringExpression theExpression = aParam.Value;
				if (theExpression != null && (theExpression.ExpressionParts != null))
				{
					bool paramsAreValid = true;
					foreach (ExpressionPart aPart in theExpression.ExpressionParts)
					{
						// Checking only for non-string value... since the expression component returns
						// "" if the value is not found, when there were no actual expression substitutions 
						if (aPart is RTExpressionPartWorkbook && !((RTExpressionPartWorkbook)aPart).IsValid)
						{
							paramsAreValid = false;
							break;
						}
					}
					if (paramsAreValid)
					{
						String value = theExpression.Value;
						bc.SetParameter(name, value);
					}
				}
			}
		}

		internal void SetParamsOnBindingContainer(Object sender, EventArgs e)
		{
			if (m_inBeforeListener)
			{
				return;
			}
			m_inBeforeListener = true;
			try
			{
				SetParamsOnBindingContainer((BindingContainer)sender);
			}
			finally
			{
				m_inBeforeListener = false;
			}
		}

		// Reads the Workbook's WorksheetParameters, builds the collection of RTVariables 
		private void Initialize()
		{
			WorksheetParameter[] parameters = m_runtimeWorksheet.WorksheetDef.Parameters;
			if (parameters == null)
			{
				return;
			}

			m_bcParameters = new Dictionary<string, RTStringExpression>();
			for (int n = parameters.Length, i = 0; i < n; i++)
			{
				WorksheetParameter aWsParam = parameters[i];
				String paramName = aWsParam.Parameter.Name;
				if (!String.IsNullOrEmpty(paramName))
				{
					RTStringExpression value = new RTStringExpression(
						m_runtimeWorksheet, m_runtimeWorksheet, aWsParam.Value);

					m_bcParameters.Add(paramName, value);
				}
				else
				{
					Logger.CommonLogger.LogVerbose(
						"Omitting worksheet parameter[{0}] with empty Name. Value='{1}'",
						i,
						aWsParam.Value.Value);
				}
			}
		}

		private void Bind()
		{
			if (m_bcParameters == null || m_bcParameters.Count <= 0)
			{
				return;
			}

			foreach (KeyValuePair<String, RTStringExpression> aParam in m_bcParameters)
			{
				RTStringExpression val = aParam.Value;
				if (val != null)
					{
						val.Bind();
					}
			}
		}
	}
}
