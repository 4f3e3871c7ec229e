using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime
{
	/// <summary>
	/// WorksheetManager initializes and contains the worksheets in a workbook.
	/// </summary>
	internal sealed class WorksheetManager
	{
		private ExcelController m_controller;
		private List<RuntimeWorksheet> m_worksheets = new List<RuntimeWorksheet>();
		private bool m_isInitialized;
		private bool m_unhookEvents;

		internal WorksheetManager(ExcelController controller)
		{
			if (controller == null)
			{
				throw new ArgumentNullException("controller");
			}
			m_controller = controller;
		}

		/// <summary>
		/// Initializes the worksheets for the current workbook.
		/// </summary>
		/// <remarks>
		/// Only integrated worksheets are instantiated along with their
		/// RuntimeWorksheet helper class.  
		/// </remarks>
		internal void Initialize()
		{
			if (m_isInitialized)
			{
				return;
			}
			m_isInitialized = true;
			var workbook = m_controller.Workbook;
			foreach (ExcelWorksheet worksheet in workbook.GetWorksheets())
			{
				if (m_controller.IsTerminated)
				{
					return;
				}
				WorksheetDefCache worksheetDefCache =
					m_controller.CompDefCacheManager.WorkbookDefCache.GetWorksheetDefCache(worksheet);
				if (worksheetDefCache != null && worksheetDefCache.WorksheetDef.IsIntegrated())
				{
					RuntimeWorksheet runtimeWorksheet =
						new RuntimeWorksheet(m_controller, worksheet, worksheetDefCache);
					m_worksheets.Add(runtimeWorksheet);
					Logger.CommonLogger.LogVerbose("created RuntimeWorksheet for: {0}", worksheet);
				}
				else
				{
					Logger.CommonLogger.LogVerbose("did not create RuntimeWorksheet for: {0}", worksheet);
				}
			}

			m_unhookEvents = m_worksheets.Count > 0;
		}
		//Initialize


		/// <summary>
		/// Called from <c>ExcelController.Activate</c> to notify the worksheets
		/// that a workbook has been activated.
		/// </summary>
		internal void Activate()
		{
			// ensure that the active sheets get intialized
			ExcelWorksheet activeWorksheet = m_controller.Workbook.ActiveSheet;
			RuntimeWorksheet activeRuntimeWorksheet = null;

			foreach (RuntimeWorksheet runtimeWorksheet in m_worksheets)
			{
				if (activeWorksheet != null && runtimeWorksheet.Worksheet != null &&
					runtimeWorksheet.Worksheet.Equals(activeWorksheet))
				{
					activeRuntimeWorksheet = runtimeWorksheet;
				}
				// Since the Task Pane tab spans all workbooks (it relies on the Active workbook), the Task Pane
				// title is set during Controller.Activate, and maintained by ExcelController.SetTaskPaneTitle.
				Logger.CommonLogger.LogVerbose("{0}: updating worksheet title", runtimeWorksheet.WorksheetName);
				runtimeWorksheet.UpdateWorksheetTitle();
			}

			if (activeRuntimeWorksheet != null)
			{
				Logger.CommonLogger.LogVerbose("{0}: active Excel sheet being initialized", activeRuntimeWorksheet.WorksheetName);
				activeRuntimeWorksheet.ActivateWorksheet();
			}
		}
		//Activate


		/// <summary>
		/// Finds the runtime worksheet for the active sheet of the workbook.
		/// </summary>
		/// <returns>active runtime worksheet</returns>
		internal RuntimeWorksheet GetActiveWorksheet()
		{
			if (m_worksheets.Count == 0)
			{
				return null;
			}
			return FindWorksheet(m_controller.Workbook.ActiveSheet);
		}
		// GetActiveWorksheet

		/// <param name="worksheet">an ExcelWorksheet</param>
		/// <returns>the runtime worksheet that represents the specified worksheet, or null if not found</returns>
		internal RuntimeWorksheet FindWorksheet(ExcelWorksheet worksheet)
		{
			if (worksheet == null) return null;
			foreach (RuntimeWorksheet runtimeWorksheet in m_worksheets)
			{
				if (runtimeWorksheet.Worksheet.Equals(worksheet))
				{
					return runtimeWorksheet;
				}
			}
			return null;
		}

		/// <summary>
		/// Clear the bound data and pending changes for all integrated worksheets that have not been deleted.
		/// </summary>
		internal void ClearAllData()
		{
			foreach (RuntimeWorksheet runtimeWorksheet in m_worksheets)
			{
				if (!runtimeWorksheet.IsDeleted)
				{
					runtimeWorksheet.ComponentManager.ClearData();
					runtimeWorksheet.BindingContainer.ClearPendingChanges();
				}
			}
		}

		/// <summary>
		/// Flush caches for all integrated worksheets that have not been deleted.
		/// </summary>
		internal void FlushCaches()
		{
			foreach (RuntimeWorksheet runtimeWorksheet in m_worksheets)
			{
				if (!runtimeWorksheet.IsDeleted)
				{
					runtimeWorksheet.FlushCache();
				}
			}
		}
		
		/// <summary>
		/// Called from <c>ExcelController.Shutdown</c> during terminate of a workbook.
		/// </summary>
		internal void Shutdown()
		{
			foreach (RuntimeWorksheet runtimeWorksheet in m_worksheets)
			{
				runtimeWorksheet.Shutdown();
			}
		}

		/// <summary>
		/// Called from <c>ExcelController.Terminate</c> during termination of the controller.
		/// </summary>
		internal void Terminate()
		{
			if (m_isInitialized == false)
			{
				return;
			}
			foreach (RuntimeWorksheet runtimeWorksheet in m_worksheets)
			{
				runtimeWorksheet.Terminate();
			}

			m_worksheets.Clear();
			m_unhookEvents = false;
			m_isInitialized = false;
		}

		/// <summary>
		/// Called from <c>ExcelController.Deactivate</c>
		/// </summary>
		internal void UnhookEvents()
		{
			if (m_unhookEvents == false)
			{
				return;
			}
			m_unhookEvents = false;

			foreach (RuntimeWorksheet runtimeWorksheet in m_worksheets)
			{
				runtimeWorksheet.UnhookEvents();
			}
		}
		
		/// <returns>an ICollection of the runtime worksheets</returns>
		internal IEnumerable<RuntimeWorksheet> GetWorksheets()
		{
			return m_worksheets;
		}

		/// <summary>
		/// The number of RuntimeWorksheets in this instance.
		/// </summary>
		internal int Count
		{
				get
				{
						return m_worksheets.Count;
				}
		}
	}
}
