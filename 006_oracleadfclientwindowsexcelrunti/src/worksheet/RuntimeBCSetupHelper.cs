/*
 * Links a worksheet to its binding container's setup action. With a non-blank action id, the
 * constructor stores both, registers the id with the container and subscribes to its setup-failure
 * event. A failure then disables the worksheet for the instance's lifespan. With a blank id the
 * helper stays inactive and every method does nothing.
 */
using System;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.worksheet
{
	class RuntimeBCSetupHelper : oracle.adf.client.windows.common_internal.IEventListener
	{
		internal RuntimeBCSetupHelper(RuntimeWorksheet worksheet, BindingContainer bc, string setupActionId)
		{
			// A null or whitespace-only id leaves Worksheet and BindingContainer unset, so the
			// IsActive checks guard every later use of them.
			IsActive = !string.IsNullOrWhiteSpace(setupActionId);
			if (IsActive)
			{
				Logger.CommonLogger.LogVerbose("initializing setup helper for worksheet: {0}, action id: {1}", worksheet.WorksheetName, setupActionId);
				Worksheet = worksheet;
				BindingContainer = bc;
				BindingContainer.SetSetupAction(setupActionId);
				HookEvents();
			}
		}

		/// <summary>
		/// Hooks the listener for setup action failures of the binding container.
		/// </summary>
		public void HookEvents()
		{
			if (IsActive)
			{
				if (!m_setupActionFailureListenerHooked)
				{
					BindingContainer.SetupActionFailed += HandleSetupActionFailed;
					m_setupActionFailureListenerHooked = true;
				}
			}
		}
		
		public void UnhookEvents()
		{
			if (IsActive)
			{
				if (m_setupActionFailureListenerHooked)
				{
					BindingContainer.SetupActionFailed -= HandleSetupActionFailed;
					m_setupActionFailureListenerHooked = false;
				}
			}
		}

		internal void Terminate()
		{
			if (IsActive)
			{
				UnhookEvents();
			}
		}

		/// <summary>
		/// Tracks subscription so repeated HookEvents calls never attach the handler twice and
		/// UnhookEvents can be called more than once.
		/// </summary>
		private bool m_setupActionFailureListenerHooked;

		private void HandleSetupActionFailed(object sender, EventArgs e)
		{
			Worksheet.Disable(DisablementMode.InstanceLifeSpan);
		}
		private RuntimeWorksheet Worksheet { get; set; }
		private BindingContainer BindingContainer { get; set; }
		private bool IsActive { get; set; }
	}
}
