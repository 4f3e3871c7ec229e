/*
 * Tracks the time zone a workbook was last saved in and, on reopening, decides whether worksheet
 * data must be converted to the current local zone. The constructor loads the saved zone from the
 * workbook cache, and CheckForConflict compares it with the local zone and sorts the worksheets
 * into Yes, No and Unknown lists. ConvertTimeZoneSensitiveData then converts the Yes and Unknown
 * sheets and records the local zone as the new saved one. SaveState writes worksheet state first
 * and then flushes the saved zone to a cache item. When the conversion mode disables tracking,
 * every path returns early or throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common_internal.util;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime
{
    /// <summary>
    /// Manages time zone state for ExcelController
    /// </summary>
    internal sealed class TimeZoneManager
    {
        internal TimeZoneManager(ExcelController controller, TimeZoneConversionMode conversionMode)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");

            Controller = controller;
            ConversionMode = conversionMode;

            // With tracking disabled LastSaved stays null, so IsWorkbookTrackingTimeZone is false
            // for the life of this instance.
            if (IsTrackingDisabled)
            {
                Logger.CommonLogger.LogVerbose("Not tracking time zone data in this workbook");
            }
            else
            {
                LoadStateFromCache();

                Logger.CommonLogger.LogVerbose(
                    "Local time zone: {0}, Last saved time zone: {1}",
                    TimeZoneUtils.GetTimeZoneDisplayValue(Local),
                    TimeZoneUtils.GetTimeZoneDisplayValue(LastSaved));
            }
        }

        /// <summary>
        /// True only when tracking is enabled and a saved zone exists, either loaded from the cache
        /// or set by Capture.
        /// </summary>
        internal bool IsWorkbookTrackingTimeZone
        {
            get { return !IsTrackingDisabled && (LastSaved != null); }
        }

        /// <summary>
        /// Returns true only when the zones differ and at least one worksheet is sensitive or
        /// unknown; tzs is No whenever no comparison was made. This call also fills the worksheet
        /// lists that ConvertTimeZoneSensitiveData walks, so it must run before a conversion.
        /// </summary>
        internal bool CheckForConflict(out TzSensitivity tzs)
        {
            tzs = TzSensitivity.No;

            if (!IsWorkbookTrackingTimeZone || CheckSavedMatchesLocal())
                return false;

            tzs = CheckTzSensitivity();
            Logger.CommonLogger.LogVerbose(
                "Time zone conflict detected. Workbook has time zone sensitivity: {0}", tzs);

            return tzs != TzSensitivity.No;
        }

        internal void SaveState()
        {
            // stick the time zone info into the cache
            if (IsTrackingDisabled)
                return;

            // Worksheets are saved first because that step may call Capture, and LastSaved must be
            // set before the check below.
            SaveWorksheetsState();

            // When no zone has been recorded, nothing is written, so the workbook keeps no time
            // zone cache item.
            if (LastSaved != null)
            {
                // The cache item found at load time is reused; a new one is created only on the
                // first save of a tracked zone.
                if (WorkbookTzCacheItem == null)
                    WorkbookTzCacheItem = Controller.WorkbookCache.CreateWorkbookTzCacheItem();

                WorkbookTzCacheItem.TimeZoneInfo = LastSaved;
                WorkbookTzCacheItem.Flush();
            }
        }

        /// <summary>
        /// Sets LastSaved in memory only; it reaches the workbook cache on the next SaveState.
        /// </summary>
        internal void Capture()
        {
            if (IsTrackingDisabled)
                return;

            TimeZoneInfo tzi = Local;
            LastSaved = tzi;

            Logger.CommonLogger.LogVerbose("capturing local time zone info: {0}", tzi);
        }

        internal void ConvertTimeZoneSensitiveData()
        {
            // display a busy message
            // convert the data
            if (IsTrackingDisabled)
                throw new AdfdiException("cannot convert when tracking is disabled");

            string title = TimeZoneResources.ConversionStatusTitle;
            string message = TimeZoneResources.ConversionStatusMessage;

            BusyMessageHandler busyMsgHdlr = 
                new BusyMessageHandler(message, title, StartupMode.Runtime);

            busyMsgHdlr.DisplayDialog();

            try
            {
                ConvertTzsd();

                // The handler is closed and nulled before the completion message so the busy
                // dialog is gone while that message shows, and the finally block does not close it
                // a second time.
                busyMsgHdlr.CloseDialog();
                busyMsgHdlr = null;
                ShowConversionCompleteDialog();
            }
            finally
            {
                // Reached with a live handler only when conversion threw; the dialog is closed and
                // the exception still propagates, so no completion message appears.
                if (busyMsgHdlr != null)
                    busyMsgHdlr.CloseDialog();
            }
        }

        internal bool ShowConflictDialog(TzSensitivity tzs, bool allowCancel)
        {
            if (LastSaved == null)
                throw new ArgumentNullException("LastSaved");

            string title = TimeZoneResources.ConflictDialogTitle;
            string prompt = TimeZoneResources.ConflictDialogPrompt;
            // The saved zone's display name fills the first placeholder and the local zone's name
            // the second.
            string promptString = StringHelper.SafeFormat(
                prompt, LastSaved.DisplayName, Local.DisplayName);

            MessageBoxButtons mbb = allowCancel ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK;
            MessageBoxDefaultButton mbdb = MessageBoxDefaultButton.Button1;
            MessageBoxIcon mbi = MessageBoxIcon.Information;

            Logger.CommonLogger.LogInfo(promptString);

            DialogResult result = MsgUtils.Message(promptString, title, mbb, mbi, mbdb);

            // Any result other than OK, such as Cancel, counts as declining the conversion.
            return result == DialogResult.OK;
        }

        private ExcelController Controller
        {
            get; set;
        }

        private WorkbookTzCacheItem WorkbookTzCacheItem
        {
            get; set;
        }

        private TimeZoneInfo LastSaved
        {
            get; set;
        }

        /// <summary>
        /// Re-read on every access rather than cached, so a change of the system zone after load is
        /// seen by later checks.
        /// </summary>
        private TimeZoneInfo Local
        {
            get { return TimeZoneUtils.GetLocalTimeZoneInfo(); }
        }

        /// <summary>
        /// Worksheet lists are created by ResetLists at the start of each sensitivity check and
        /// stay null until the first one.
        /// </summary>
        private List<DIWorksheet> YesList
        {
            get; set;
        }

        private List<DIWorksheet> NoList
        {
            get; set;
        }

        private List<DIWorksheet> UnknownList
        {
            get; set;
        }

        private TimeZoneConversionMode ConversionMode
        {
            get; set;
        }

        private bool IsTrackingDisabled
        {
            get
            {
                return ConversionMode == TimeZoneConversionMode.Off;
            }
        }

        private bool CheckSavedMatchesLocal()
        {
            string wbName = string.Empty;
            // The workbook name is fetched only when verbose logging is on, since it is used for
            // nothing but log text.
            if (Logger.CommonLogger.IsVerbose)
                wbName = Controller.Workbook.Name;

            // - verify if the Workbook is tracking tz
            if (!IsWorkbookTrackingTimeZone)
            {
                Logger.CommonLogger.LogVerbose(
                    "not tracking time zone for workbook: {0}", wbName);
                return false;
            }

            TimeZoneInfo saved = LastSaved;
            TimeZoneInfo local = Local;

            // - check if time zones "match"
            //   - they can be different time zones with same rules apply
            if (local.Id.Equals(saved.Id))
            {
                Logger.CommonLogger.LogVerbose(
                    "time zone Ids match for workbook: {0}", wbName);
                return true;
            }

            // - check to see if base offsets are the same
            if (!local.BaseUtcOffset.Equals(saved.BaseUtcOffset))
            {
                Logger.CommonLogger.LogVerbose(
                    "base offsets don't match (workbook: {0})", wbName);
                return false;
            }

            // - check to see if dst settings are the same
            if (local.SupportsDaylightSavingTime != saved.SupportsDaylightSavingTime)
            {
                Logger.CommonLogger.LogVerbose(
                    "DST flags don't match (workbook: {0})", wbName);
                return false;
            }

            // - do detailed check of time zone rules
            if (!local.HasSameRules(saved))
            {
                Logger.CommonLogger.LogVerbose(
                    "time zone rules don't match (workbook: {0})", wbName);
                return false;
            }

            // - we know the workbook is tracking tz and the local tz rules match the last saved

            Logger.CommonLogger.LogVerbose("time zones match (workbook: {0})", wbName);
            return true;
        }

        private TzSensitivity CheckTzSensitivity()
        {
            // Fresh lists each call, so a worksheet never appears twice across repeated checks.
            ResetLists();
            TzSensitivity worksheetTzs;
            foreach (DIWorksheet worksheet in Controller.AdfdiWorksheets)
            {
                worksheetTzs = worksheet.CheckTzSensitivity();

                if (Logger.CommonLogger.IsVerbose)
                    Logger.CommonLogger.LogVerbose(
                        "worksheet: {0} reports time zone sensitivity: {1}",
                        worksheet.WorksheetName, worksheetTzs);

                switch (worksheetTzs)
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
                        throw new NotImplementedException(
                            "unknown TzSensitivity value: " + worksheetTzs);
                }
            }

            // No only when every worksheet reported No; an empty worksheet collection also gives
            // No, because 0 equals 0.
            if (NoList.Count == Controller.AdfdiWorksheets.Count)
                return TzSensitivity.No;

            // Any Yes wins over Unknown: sheets reporting No, Unknown, Yes give Yes, while No,
            // Unknown, No gives Unknown.
            return (YesList.Count > 0) ? TzSensitivity.Yes : TzSensitivity.Unknown;
        }

        private void ConvertTzsd()
        {
            // The saved zone is read before Capture below replaces it with the local one.
            TimeZoneInfo saved = LastSaved;
            TimeZoneInfo local = Local;
            // Sheets in NoList are skipped; Unknown sheets are converted as well as Yes sheets.
            foreach (DIWorksheet worksheet in YesList)
                worksheet.ConvertTimeZoneSensitiveData(saved, local);

            foreach (DIWorksheet worksheet in UnknownList)
                worksheet.ConvertTimeZoneSensitiveData(saved, local);

            // update master doc
            Capture();
        }

        /// <summary>
        /// Every non-deleted worksheet saves its cache state, because the loop does not stop at the
        /// first sensitive sheet.
        /// </summary>
        private void SaveWorksheetsState()
        {
            // take state from worksheets!
            bool needsCapture = false;
            foreach (DIWorksheet worksheet in Controller.AdfdiWorksheets)
            {
                if (!worksheet.IsDeleted)
                {
                    if (worksheet.SaveTzsdCacheState() == TzSensitivity.Yes)
                    {
                        needsCapture = true;
                    }
                }
            }

            // An existing saved zone is never overwritten here, so saving in a new zone keeps the
            // old zone until a conversion captures the new one.
            if (needsCapture && LastSaved == null)
            {
                // This condition only happens when:
                // - workbook is being saved as new (not after upload)
                // - at least one worksheet is tz sensitive and has its cache state saved
                // Grab the current time zone info
                Capture();
            }
        }

        private void LoadStateFromCache()
        {
            TimeZoneInfo tzi = null;

            // The found item is kept so SaveState can update it instead of creating a second one.
            WorkbookTzCacheItem = Controller.WorkbookCache.FindWorkbookTzCacheItem();
            if (WorkbookTzCacheItem != null)
            {
                tzi = WorkbookTzCacheItem.TimeZoneInfo;
            }

            // Null when the workbook has no time zone cache item, which leaves the workbook
            // untracked.
            LastSaved = tzi;
        }

        private void ShowConversionCompleteDialog()
        {
            string title = TimeZoneResources.ConversionCompleteTitle;
            string message = TimeZoneResources.ConversionCompleteMessage;
            // The workbook name fills the first placeholder and the local zone's display name the
            // second.
            string messageString = StringHelper.SafeFormat(
                message, Controller.Workbook.Name, Local.DisplayName);

            MsgUtils.ReportInfo(title, messageString, (Exception)null);
        }

        private void ResetLists()
        {
            YesList = new List<DIWorksheet>();
            NoList = new List<DIWorksheet>();
            UnknownList = new List<DIWorksheet>();
        }
    }
}
