/*
 * Records the time zone a workbook was last saved in, detects when it differs from the machine's
 * local zone, and converts worksheet data across the change. Unless the conversion mode is
 * Disabled, the constructor loads LastSaved from the workbook cache item. CheckForConflict
 * compares LastSaved with the local zone and, when they differ, asks each runtime worksheet for
 * its sensitivity and sorts the sheets into the Yes, No and Unknown lists.
 * ConvertTimeZoneSensitiveData relies on those lists, so it needs CheckForConflict to have found a
 * conflict first; it then recaptures the local zone. SaveState writes per-sheet cache state and
 * flushes LastSaved to the cache item.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.common_internal.util;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime
{
    internal sealed class TimeZoneManager
    {
        /// <summary>
        /// A null controller throws. In Disabled mode the cache is never read, so LastSaved stays
        /// null.
        /// </summary>
        internal TimeZoneManager(ExcelController controller, TimeZoneConversionMode conversionMode)
        {
            if (controller is null)
            {
                throw new ArgumentNullException("controller");
            }

            Controller = controller;
            ConversionMode = conversionMode;

            if (IsTrackingDisabled)
            {
                Logger.CommonLogger.LogVerbose("Not tracking time zone data in this workbook");
                return;
            }

            LoadStateFromCache();

            Logger.CommonLogger.LogVerbose("Local time zone: {0}, Last saved time zone: {1}",
                TimeZoneUtils.GetTimeZoneDisplayValue(Local), TimeZoneUtils.GetTimeZoneDisplayValue(LastSaved));
        }

        /// <summary>
        /// Tracking starts only once a time zone has been recorded, either loaded from the cache or
        /// captured.
        /// </summary>
        internal bool IsWorkbookTrackingTimeZone => !IsTrackingDisabled && LastSaved is not null;

        /// <summary>
        /// The method returns true only when the zones differ and the workbook's sensitivity is Yes
        /// or Unknown. Example: saved and local zones with the same Id give false and leave tzs at
        /// No.
        /// </summary>
        internal bool CheckForConflict(out TzSensitivity tzs)
        {
            tzs = TzSensitivity.No;

            if (!IsWorkbookTrackingTimeZone)
            {
                return false;
            }

            if (CheckSavedMatchesLocal())
            {
                return false;
            }

            tzs = CheckTzSensitivity();
            Logger.CommonLogger.LogVerbose("Time zone conflict detected. Workbook has time zone sensitivity: {0}", tzs);

            return tzs != TzSensitivity.No;
        }

        /// <summary>
        /// The cache item is created on demand and only written when there is a zone to store. A
        /// workbook with no sensitive data and no loaded zone writes nothing.
        /// </summary>
        internal void SaveState()
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            SaveWorksheetsState();

            if (LastSaved is not null)
            {
                if (WorkbookTzCacheItem is null)
                {
                    WorkbookTzCacheItem = Controller.CacheManager.WorkbookCache.CreateWorkbookTzCacheItem();
                }

                WorkbookTzCacheItem.TimeZoneInfo = LastSaved;

                WorkbookTzCacheItem.Flush();
            }
        }

        /// <summary>
        /// Overwrites LastSaved with the current local zone, whatever was stored before.
        /// </summary>
        internal void Capture()
        {
            if (IsTrackingDisabled)
            {
                return;
            }

            TimeZoneInfo local = Local;
            LastSaved = local;
            Logger.CommonLogger.LogVerbose("capturing local time zone info: {0}", local);
        }

        /// <summary>
        /// The progress dialog is closed and set to null before the completion message is shown.
        /// This keeps the two dialogs from overlapping and stops the finally block from closing it
        /// again. If the conversion throws, the finally block still closes the dialog and the
        /// exception propagates.
        /// </summary>
        internal void ConvertTimeZoneSensitiveData()
        {
            if (IsTrackingDisabled)
            {
                throw new AdfdiException("cannot convert when tracking is disabled");
            }

            string conversionTitle = TimeZoneResources.ConversionStatusTitle;
            string conversionMessage = TimeZoneResources.ConversionStatusMessage;

            ProgressDisplayManager progress = new ProgressDisplayManager
            {
                Title = conversionTitle,
                MainMessage = conversionMessage,
                Mode = ProgressDisplayMode.IndeterminateMainOnly
            };
            progress.DisplayDialog();
            progress.SetDetailProgressUnknownMode(true);

            try
            {
                ConvertTzsd();
                progress.CloseDialog();
                progress = null;
                ShowConversionCompleteDialog();
            }
            finally
            {
                progress?.CloseDialog();
            }
        }

        /// <summary>
        /// Returns true only for an OK result. LastSaved must already be set, which
        /// CheckForConflict returning true guarantees.
        /// </summary>
        internal bool ShowConflictDialog(bool allowCancel)
        {
            if (LastSaved is null)
            {
                throw new InvalidOperationException("LastSaved cannot be null");
            }

            string caption = TimeZoneResources.ConflictDialogTitle;
            string message = StringHelper.SafeFormat(TimeZoneResources.ConflictDialogPrompt, LastSaved.DisplayName,
                Local.DisplayName);
            MessageBoxButtons buttons = allowCancel ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK;
            MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;

            return MsgUtils.Message(message, caption, buttons, icon, defaultButton) == DialogResult.OK;
        }

        private ExcelController Controller { get; }

        private WorkbookTzCacheItem WorkbookTzCacheItem { get; set; }

        private TimeZoneInfo LastSaved { get; set; }

        /// <summary>
        /// Read fresh on every access, so a change to the machine's time zone is seen on the next
        /// call.
        /// </summary>
        private static TimeZoneInfo Local => TimeZoneUtils.GetLocalTimeZoneInfo();

        /// <summary>
        /// These lists are null until CheckTzSensitivity runs and are rebuilt from scratch on each
        /// run.
        /// </summary>
        private List<RuntimeWorksheet> YesList { get; set; }
        private List<RuntimeWorksheet> NoList { get; set; }
        private List<RuntimeWorksheet> UnknownList { get; set; }

        private TimeZoneConversionMode ConversionMode { get; }

        private bool IsTrackingDisabled => ConversionMode == TimeZoneConversionMode.Disabled;

        /// <summary>
        /// Matching Ids count as a match immediately. Otherwise the base offset, the daylight
        /// saving flag and the adjustment rules must all agree. Example: two zones with different
        /// Ids, both at UTC+01:00 with no daylight saving and the same rules, are treated as the
        /// same. The workbook name is fetched only when verbose logging is on.
        /// </summary>
        private bool CheckSavedMatchesLocal()
        {
            string workbookName = string.Empty;
            if (Logger.CommonLogger.IsVerbose)
            {
                workbookName = Controller.Workbook.Name;
            }

            if (!IsWorkbookTrackingTimeZone)
            {
                Logger.CommonLogger.LogVerbose("not tracking time zone for workbook: {0}", workbookName);
                return false;
            }

            TimeZoneInfo lastSaved = LastSaved;
            TimeZoneInfo local = Local;

            if (local.Id.Equals(lastSaved.Id))
            {
                Logger.CommonLogger.LogVerbose("time zone Ids match for workbook: {0}", workbookName);
                return true;
            }

            if (!local.BaseUtcOffset.Equals(lastSaved.BaseUtcOffset))
            {
                Logger.CommonLogger.LogVerbose("base offsets don't match (workbook: {0})", workbookName);
                return false;
            }

            if (local.SupportsDaylightSavingTime != lastSaved.SupportsDaylightSavingTime)
            {
                Logger.CommonLogger.LogVerbose("DST flags don't match (workbook: {0})", workbookName);
                return false;
            }

            if (!local.HasSameRules(lastSaved))
            {
                Logger.CommonLogger.LogVerbose("time zone rules don't match (workbook: {0})", workbookName);
                return false;
            }

            Logger.CommonLogger.LogVerbose("time zones match (workbook: {0})", workbookName);
            return true;
        }

        /// <summary>
        /// The result is No only when the number of No answers equals the runtime worksheet count.
        /// Any Yes gives Yes, and everything else gives Unknown. Example: three sheets answering
        /// No, No and Unknown give Unknown.
        /// </summary>
        private TzSensitivity CheckTzSensitivity()
        {
            ResetLists();

            foreach (RuntimeWorksheet worksheet in Controller.RuntimeWorksheets.GetWorksheets())
            {
                TzSensitivity tzs = worksheet.TimeZoneHelper.CheckTzSensitivity();
                if (Logger.CommonLogger.IsVerbose)
                {
                    Logger.CommonLogger.LogVerbose("worksheet: {0} reports time zone sensitivity: {1}",
                        worksheet.WorksheetName, tzs);
                }

                switch (tzs)
                {
                    case TzSensitivity.Yes:
                        YesList.Add(worksheet);
                        break;
                    case TzSensitivity.No:
                        NoList.Add(worksheet);
                        break;
                    case TzSensitivity.Unknown:
                        UnknownList.Add(worksheet);
                        break;
                    default:
                        // A TzSensitivity value not handled by the cases above throws instead of
                        // being silently left out of every list.
                        throw new NotImplementedException("unknown TzSensitivity value: " + tzs);
                }
            }

            if (NoList.Count == Controller.RuntimeWorksheets.Count)
            {
                return TzSensitivity.No;
            }

            if (YesList.Count > 0)
            {
                return TzSensitivity.Yes;
            }

            return TzSensitivity.Unknown;
        }

        /// <summary>
        /// Sheets in the Unknown list are converted as well as those in the Yes list. Capture then
        /// records the local zone, so the next CheckSavedMatchesLocal reports a match.
        /// </summary>
        private void ConvertTzsd()
        {
            TimeZoneInfo fromTimeZone = LastSaved;
            TimeZoneInfo toTimeZone = Local;

            foreach (RuntimeWorksheet worksheet in YesList)
            {
                worksheet.TimeZoneHelper.ConvertTimeZoneSensitiveData(fromTimeZone, toTimeZone);
            }

            foreach (RuntimeWorksheet worksheet in UnknownList)
            {
                worksheet.TimeZoneHelper.ConvertTimeZoneSensitiveData(fromTimeZone, toTimeZone);
            }

            Capture();
        }

        /// <summary>
        /// Deleted sheets are skipped. Every other sheet still gets SaveTzsdCacheState, even after
        /// one has reported Yes.
        /// </summary>
        private void SaveWorksheetsState()
        {
            bool isTzsd = false;

            foreach (RuntimeWorksheet worksheet in Controller.RuntimeWorksheets.GetWorksheets())
            {
                if (worksheet.IsDeleted)
                {
                    continue;
                }

                TzSensitivity tzsd = worksheet.TimeZoneHelper.SaveTzsdCacheState();
                if (tzsd == TzSensitivity.Yes)
                {
                    isTzsd = true;
                }
            }

            // A zone is captured only when none is recorded yet, so an existing saved zone is not
            // replaced just by saving.
            if (isTzsd && LastSaved is null)
            {
                Capture();
            }
        }

        /// <summary>
        /// LastSaved ends up null when the workbook has no time zone cache item.
        /// </summary>
        private void LoadStateFromCache()
        {
            TimeZoneInfo timeZoneInfo = null;

            WorkbookTzCacheItem = Controller.CacheManager.WorkbookCache.FindWorkbookTzCacheItem();
            if (WorkbookTzCacheItem is not null)
            {
                timeZoneInfo = WorkbookTzCacheItem.TimeZoneInfo;
            }

            LastSaved = timeZoneInfo;
        }

        private void ShowConversionCompleteDialog()
        {
            string caption = TimeZoneResources.ConversionCompleteTitle;
            string message = StringHelper.SafeFormat(TimeZoneResources.ConversionCompleteMessage, Controller.Workbook.Name, Local.DisplayName);

            MsgUtils.ReportInfo(caption, message, null);
        }

        private void ResetLists()
        {
            YesList = new List<RuntimeWorksheet>();
            NoList = new List<RuntimeWorksheet>();
            UnknownList = new List<RuntimeWorksheet>();
        }
    }
}
