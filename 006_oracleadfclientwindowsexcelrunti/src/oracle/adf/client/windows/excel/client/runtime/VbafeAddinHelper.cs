/*
 * Checks whether a workbook is marked by a metadata worksheet, and whether a specific COM add-in
 * is registered with Excel. When the add-in is missing, it offers to open its installer page in
 * the default browser. The add-in lookup is cached in two static fields, so later calls reuse the
 * first successful result. Both public methods log and swallow exceptions rather than passing them
 * to callers.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.client.runtime
{
  public static class VbafeAddinHelper
  {
    internal const string VbafeMetadataSheetName = "_VBCS_Metadata";

    internal const string HeadlessInstallerPageShown = "VbafeAddinHelper.InstallerPageShown";

    internal const string VbafeAddinInstallerPage =
      "https://downloads.vendor.example/cloud/visual-builder-addin-downloads.html";

    private const string VbafeAddinName = "Oracle Visual Builder Add-in for Excel";

    private const string VbafeAddinId = "Oracle.VbcsExcelAddin";

    /// <summary>
    /// Set only after a lookup returns, so a null VbafeAddin afterwards means "not installed"
    /// rather than "not yet checked"; nothing resets it, so an add-in installed later in the
    /// session is not seen.
    /// </summary>
    private static bool HaveCheckedVbafeAddin = false;
    private static OfficeComAddin VbafeAddin = null;

    public static bool IsWorkbookEnabledForVbafe(ExcelWorkbook workbook)
    {
      try
      {
        ExcelWorksheet? vbcsMetadataSheet = workbook.GetWorksheetByName(VbafeMetadataSheetName);
        // Only the sheet's existence under this exact name matters; its contents are never read.
        return (vbcsMetadataSheet is not null);
      }
      catch (Exception ex)
      {
        Logger.CommonLogger.LogVerbose(ex, "encountered an exception testing workbook for VBAFE enablement");
        // A workbook that cannot be queried is treated as not enabled.
        return false;
      }
    }

    public static void CheckIsVbafeAddinInstalled(string workbookName)
    {
      try
      {
        if (!HaveCheckedVbafeAddin)
        {
          VbafeAddin = ExcelApplication.Instance.ComAddins.GetAddin(VbafeAddinId);
          HaveCheckedVbafeAddin = true;
        }

        // No "already prompted" flag is kept, so every call prompts again while the add-in stays
        // missing.
        if (VbafeAddin is null)
        {
          string message = StringHelper.SafeFormat(
            RTResources.DownloadVbafeAddinWindowPrompt,
            new object[2] { workbookName, VbafeAddinName });
          string title = RTResources.DownloadVbafeAddinWindowTitle;
          DialogResult dlgResult = DialogHelper.TryToShowMessageInForeground(message, title, MessageBoxButtons.YesNo,
            MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
          if (dlgResult == DialogResult.Yes)
          {
            BrowseToVbafeAddinInstallerPage();
          }
        }
        else
        {
          Logger.CommonLogger.LogInfo("Found add-in installed: {0}: {1} (enabled: {2})",
            VbafeAddinId, VbafeAddin.Description, VbafeAddin.Enabled);
        }
      }
      catch (Exception ex)
      {
        // If the COM lookup throws, HaveCheckedVbafeAddin stays false and the next call retries
        // it.
        Logger.CommonLogger.LogVerbose(ex, "encountered error checking for add-in: {0}", VbafeAddinId);
      }
    }

    static void BrowseToVbafeAddinInstallerPage()
    {
      Logger.CommonLogger.LogInfo("Starting default browser and navigating to: {0}", 
        VbafeAddinInstallerPage);
      if (!ClientInfo.Instance.Headless.Enabled)
      {
        // Start the default web browser on the windows machine and navigate to the URL of the installer page of VBAFE.
        Process.Start(VbafeAddinInstallerPage);
      }
      else
      {
        // Headless runs open no browser; the page is stored under this key so the would-be
        // navigation can still be observed.
        ClientInfo.Instance.Headless.Properties.Set(HeadlessInstallerPageShown,VbafeAddinInstallerPage);
      }
    }
  }
}
