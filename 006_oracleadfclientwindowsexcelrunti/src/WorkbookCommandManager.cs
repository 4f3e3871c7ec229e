using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.cache;

namespace oracle.adf.client.windows.excel.runtime
{
	/// <summary>
	/// The WorkbookCommandManager class executes the commands associated with
	/// the ribbon/toolbar workbook-level component.
	/// </summary>
	public sealed class WorkbookCommandManager
	{
		private ExcelController m_controller;

		internal WorkbookCommandManager(ExcelController controller)
		{
			if (controller == null)
				throw new ArgumentNullException("controller");

			m_controller = controller;
		}

		/// <summary>
		/// Displays the AboutDialog for the Runtime product.
		/// </summary>
		public void DisplayAboutDialog(string menuText)
		{
			Logger.CommonLogger.LogInfo("Displaying About Dialog: {0}", m_controller.Workbook);

			AboutInfo aboutInfo = new AboutInfo(m_controller.Workbook);
			AddRuntimeAboutInfo(aboutInfo);

			menuText = DialogUtils.StripKeyTip(menuText);

			RuntimeClientUpdater updater = new RuntimeClientUpdater(
				m_controller.ServerInfo, m_controller.FullRemoteServletPath);

			using (AboutDialog dialog = new AboutDialog(AboutBoxMode.Runtime, menuText, aboutInfo, updater))
			{
				dialog.ShowDialog(ParentWindow.GetInstance);
			}

			Logger.CommonLogger.LogVerbose("exit");
		}

		/// <summary>
		/// Populates the specified AboutInfo object with runtime product information.
		/// </summary>
		/// <param name="aboutInfo">The object to which the details are added.</param>
		public void AddRuntimeAboutInfo(AboutInfo aboutInfo)
		{
			try
			{
				PopulateBrandingItems(aboutInfo.AddBrandingItem);

				CacheUtils.GetCacheWorksheetVersions(m_controller.Workbook,
					aboutInfo.AddLayoutVersion);

				BindingContainer.PopulateVersions(aboutInfo.AddAdditionalVersion);

				if (m_controller.ServerInfo != null)
				{
					m_controller.ServerInfo.GetDiagnostics(aboutInfo.AddServerInfo);
				}
			}
			catch (Exception ex)
			{
				Logger.CommonLogger.LogVerbose(ex,
					"Unexpected exception while computing runtime about info.");
			}
	
		}

		/// <summary>
		/// Clears all of the data for all worksheets in the workbook.
		/// </summary>
		/// <remarks>
		/// The user is prompted for confirmation before any data is deleted.
		/// </remarks>
		public void ClearAllDataCommand()
		{
			if (ShouldBlockMethod(WorkbookMethod.ClearAllData)) return;

			Logger.CommonLogger.LogInfo("Clearing All Data: {0}", m_controller.Workbook);

			string msgTitle = m_controller.ResourceManager.GetOverride("CLEARDATA_CONFIRM_TITLE");

			const MessageBoxButtons dialogButtons = MessageBoxButtons.YesNo;

			if (MsgUtils.Message(m_controller.ResourceManager.GetOverride(
				"CLEARDATA_CONFIRM_PROMPT"), msgTitle, dialogButtons, MessageBoxIcon.Question,
				MessageBoxDefaultButton.Button2) != DialogResult.Yes)
			{
				return;
			}

			m_controller.ReinitializeWorkbook();
		}
		
		/// <summary>
		/// Toggles the Status Viewer Task Pane.
		/// </summary>
		public void ToggleStatusViewerCommand()
		{
			Logger.CommonLogger.LogInfo("Toggle Status Viewer: {0}", m_controller.Workbook);
			RuntimeWorksheet worksheet = m_controller.RuntimeWorksheets.GetActiveWorksheet();
			if (worksheet == null || !worksheet.IsInitialized)
			{
				string title = RTResources.StatusViewerTitle;
				MsgUtils.Alert(RTResources.StatusViewerNotIntegratedWorksheetPrompt,
						title,
						MessageBoxIcon.Asterisk);
			}
			else
			{
				m_controller.TaskPaneManager.ToggleStatusViewer(worksheet);
			}

			Logger.CommonLogger.LogVerbose("exit");
		}

		/// <summary>
		/// Edits the webappRoot parameter for the specified workbook.
		/// </summary>
		public void EditWorkbookOptions()
		{
			if (ShouldBlockMethod(WorkbookMethod.EditWorkbookOptions)) return;

			Logger.CommonLogger.LogInfo("Editing Workbook Options: {0}", m_controller.Workbook);

			string oldWebAppRoot = m_controller.Settings.WebAppRoot;

			if (EditWebAppRoot(false))
			{
				Logger.CommonLogger.LogVerbose("old {0}", (oldWebAppRoot != null) ? oldWebAppRoot : "null");

				string newWebAppRoot = m_controller.Settings.WebAppRoot;
				Logger.CommonLogger.LogVerbose("new {0}", newWebAppRoot);

				// If webappRoot was changed, confirm and then reinitialize the worksheet
				if ((string.IsNullOrEmpty(oldWebAppRoot) && !(string.IsNullOrEmpty(newWebAppRoot))) ||
					 String.Compare(oldWebAppRoot, newWebAppRoot, StringComparison.OrdinalIgnoreCase) != 0)
				{
					ConfirmWebAppRootChange(oldWebAppRoot);

				}
			}

			Logger.CommonLogger.LogVerbose("exit");
		}

		/// <summary>
		/// Login/Refresh the data for this workbook.
		/// </summary>
		public void LoginCommand(string loginCommandName)
		{
			if(ShouldBlockMethod(WorkbookMethod.Login)) return;
			try
			{
				Logger.CommonLogger.LogInfo("Logging In: {0}", m_controller.Workbook);
				RuntimeWorksheet worksheet = m_controller.RuntimeWorksheets.GetActiveWorksheet();
				if (worksheet != null && !worksheet.IsInitialized)
				{
					Logger.CommonLogger.LogVerbose("Login command: current active worksheet was not initialized sucessfully");
					bool sessionEstablishedInInit = worksheet.SessionEstablishedInInit;
					worksheet.ActivateWorksheet();
					Logger.CommonLogger.LogVerbose("Login command: current active worksheet is re-initialized");

					if (sessionEstablishedInInit)
					{
						m_controller.Login();
					}
				}
				else
				{
					m_controller.Login();
				}
			}
			catch (Exception)
			{
				if (!m_controller.TryReportConnectionFailure(loginCommandName, null))
				{
					// Exceptions that occur during worksheet activation after initialization is complete are intentionally
					// not reported, so let the exception bubble up to Excel to report it.
					throw;
				}
			}
		}
            
		/// <summary>
		/// Log off from this workbook.
		/// </summary>
		public void LogoutCommand()
		{
			if(ShouldBlockMethod(WorkbookMethod.Logout)) return;

			Logger.CommonLogger.LogInfo("Logging Out: {0}", m_controller.Workbook);
			m_controller.Logout();
		}

		/// <summary>
		/// Edit the WebAppRoot setting.
		/// </summary>
		/// <param name="allowEmpty">Allow webAppRoot to be set to empty?</param>
		/// <returns>true if the user accepted a new value; false if the dialog was canceled</returns>
		internal bool EditWebAppRoot(bool allowEmpty)
		{
			string settingName = m_controller.ResourceManager.GetOverride("SETTINGS_EDIT_TITLE");
			string prompt = m_controller.ResourceManager.GetOverride("SETTINGS_EDIT_PROMPT");
			string currentValue = m_controller.Settings.WebAppRoot;

			Logger.CommonLogger.LogVerbose("editing web app root: {0}", currentValue);

			using (EditTextSettingDialog dialog = new EditTextSettingDialog(settingName, prompt, currentValue, allowEmpty))
			{
				dialog.Validator = InternetUtils.IsUriValid;

				if (dialog.ShowDialog(ParentWindow.GetInstance) == System.Windows.Forms.DialogResult.OK)
				{
					string newValue = dialog.Setting;
					m_controller.Settings.WebAppRoot = newValue;

					Logger.CommonLogger.LogVerbose("exit: {0}", newValue);
					return true;
				}
				else
				{
					Logger.CommonLogger.LogVerbose("exit, canceled");
					return false;
				}
			}
		}

		private void PopulateBrandingItems(Action<string, string> AddBrandingItem)
		{
			NameValuePair[] brandingItems = m_controller.Settings.BrandingItems;
			if (brandingItems == null) return;

			foreach (NameValuePair nvp in brandingItems)
			{
				RTStringExpression name = new RTStringExpression(m_controller, null, nvp.Name);
				name.PropertyName = "Workbook.BrandingItems.Name";
				RTStringExpression value = new RTStringExpression(m_controller, null, nvp.Value);
				value.PropertyName = "Workbook.BrandingItems.Value";

				string evaluatedName = name.Value;
				string evaluatedValue = value.Value;

				AddBrandingItem(evaluatedName, evaluatedValue);
			}
		}

		private void ConfirmWebAppRootChange(string oldWebAppRoot)
		{
			string msgTitle = m_controller.ResourceManager.GetOverride("SETTINGS_CONFIRM_TITLE");

			const MessageBoxButtons buttons = MessageBoxButtons.YesNo;

			if (MsgUtils.Message(m_controller.ResourceManager.GetOverride(
				"SETTINGS_CONFIRM_PROMPT"), msgTitle,
				buttons, MessageBoxIcon.Warning,
				MessageBoxDefaultButton.Button2) == DialogResult.No)
			{
				// Always restore old value.
				m_controller.Settings.WebAppRoot = oldWebAppRoot;
				return;
			}

			m_controller.ReinitializeWorkbook();
		}

		private bool ShouldBlockMethod(WorkbookMethod method)
		{
			// get the label for the component method
			string iconLabel = m_controller.RibbonHelper.GetWorkbookMethodLabel(method);

			// this will show a message dialog informing the user the method is not available if it should be blocked
			return m_controller.ShouldBlockCommand(iconLabel, false);
		}
	}
    }
