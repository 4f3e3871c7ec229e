/*
 * Attaches a calendar picker to a date-bound input cell or table column. Bind rejects value
 * expressions whose data type the picker cannot handle. On each selection change that is not
 * ignored, an editable cell gets a fresh InputDateDialog, seeded with the cell's current date when
 * it can be read as one; a cell that is locked on a protected sheet is passed to the base as
 * ignored. Only one dialog is kept at a time, and showing a new one, unhooking events and
 * disposing each close or release the previous dialog.
 */
using System;

using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using System.Windows.Forms;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.ui;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// RuntimeInputDate.
    /// </summary>
    internal sealed class RTInputDate : RTInputSubcomponent, IDisposable {
        #region Construction

        public RTInputDate(worksheet.RuntimeWorksheet runtimeWorksheet, 
                           ISubcomponentOwner owner,
                           InputDateDef mdInputDate ) : base(runtimeWorksheet, owner, mdInputDate.Value, mdInputDate.ReadOnly)
        {}
 
        /// <see cref="RTSubcomponent.Bind"/>
        public override void Bind()
        {
            base.Bind();

            // Fails the bind with an error naming the value expression and the owner id. An owner
            // that is not an RTColumn is cast to RTCellInputDate to get its id.
            if (!IsDatePickerSupportedType(ValueExpression.DataType))
            {
                throw new RTErrors.ComponentsInvalidDateAttributeException(new object[] { ValueExpression.ToString(), Owner is RTColumn ? ((RTColumn)Owner).Id : ((RTCellInputDate)Owner).Id });

            }
        }

        public static bool IsDatePickerSupportedType(string type)
        {
            // Maps the type name string to the shared DataType classification before testing it.
            DataType dataType = DataUtils.GetTypeFromJavaClass(type);

            // Accepts any type mapped to Date, and any Time-mapped type except the exact,
            // case-sensitive string "java.sql.Time"; every other type returns false.
            if (dataType == DataType.Date ||
                (dataType == DataType.Time && !type.Equals("java.sql.Time"))) {
                    return true;
            } else {
                return false;
            }
        }

        #endregion

        #region Invoking

        /// <summary>
        /// Close the dialog so when the user selects another cell
        /// we can recreate it with the correct calendar value.
        /// </summary>
        private void CloseDialog()
        {
            // With no dialog open there is nothing to close.
            if (m_inputDateDialog == null) {
                return;
            }

            // A dialog the user already closed may be disposed, so Close is only called on one
            // that is still live.
            if (!m_inputDateDialog.IsDisposed) {
                m_inputDateDialog.Close();
            }

            // Cleared so the next selection builds a new dialog instead of reusing this one.
            m_inputDateDialog = null;
        }
        #endregion

        #region Cell state misc helper methods/properties

        protected override bool UseLowerLeftForValidationErrorPopup {
            // Date cells do not anchor the validation error popup at the lower left.
            get { return false; }
        }

        #endregion

        #region Event Handling

        protected override void HandleOrIgnoreSelectionChanged(bool ignoreSelectionChange, ExcelRange activeCell, ExcelRange activeArea)
        {
            // An ignored selection skips the editability check and the dialog entirely.
            if (!ignoreSelectionChange)
            {
                if (CanEditDateCell(activeCell)) {
                    ShowInputDateDialog(activeCell, activeArea);
                } else {
                    // A non-editable cell is turned into an ignored selection, so the base sees it
                    // the same way as one the caller chose to ignore.
                    ignoreSelectionChange = true;
                }
            }
            // The base handler always runs, whether or not a dialog was shown.
            base.HandleOrIgnoreSelectionChanged(ignoreSelectionChange, activeCell, activeArea);
        }

        private bool CanEditDateCell(ExcelRange activeCell)
        {
            // A locked cell on an unprotected sheet, or an unlocked cell on a protected sheet,
            // still counts as editable.
            try {
                // Note intentionally refrain from checking ValueExpression.IsReadOnly here; only the
                // locked/protected state of the cell is considered.
                if (activeCell.Locked && RuntimeWorksheet.Worksheet.IsProtected()) {
                    Logger.CommonLogger.LogVerbose("Treating date cell: {0} as read-only (locked and protected)", activeCell);
                    return false;
                }
                return true;
            }
            catch (Exception e) {
                // Any failure while reading lock or protection state is treated as not editable,
                // so no dialog opens.
                Logger.CommonLogger.LogVerbose("Exception caught interrogating locked/protected status of cell: {0} ({1} {2})",
                    activeCell, e.GetType().Name, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Show input date dialog if the cell is a valid date cell.
        /// </summary>
        /// <param name="activeCell">The currently active cell.</param>
        /// <param name="activeArea">The currently active cell's containing area.</param>
        private void ShowInputDateDialog(ExcelRange activeCell, ExcelRange activeArea)
        {
            // Closes the previous dialog first so the new one reflects the newly selected cell.
            CloseDialog();

            // Get the current Date (if any was stored in the cell).
            DateTime currentDate = default(DateTime);
            string dataType = ValueExpression.DataType;

            // If Value2 cannot be read as a date, for example an empty or text cell, the dialog is
            // built without an initial date.
            if (CellValueHelper.TryGetDateFromExcelValue(activeCell.Value2, ref currentDate)) {
                // The dialog receives the containing area rather than just the single active cell.
                m_inputDateDialog = new InputDateDialog(activeArea, currentDate, dataType);
            } else {
                m_inputDateDialog = new InputDateDialog(activeArea, dataType);
            }

            Logger.CommonLogger.LogInfo("Showing date chooser dialog at cell: {0}", activeCell);
            // Show with an owner is non-modal in Windows Forms, so selection handling returns
            // while the dialog stays open.
            m_inputDateDialog.Show(ParentWindow.GetInstance);
        }
        #endregion

        #region RuntimeComponent

        public override void UnhookEvents()
        {
            // The dialog is closed before the base unhooks, so it never outlives the event hookups
            // that opened it.
            CloseDialog();
            base.UnhookEvents();
        }
        #endregion

        #region Disposable Pattern Implementation

        ~RTInputDate()
        {
            // Passing false means the finalizer never touches the managed dialog.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Calls after the first dispose do nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Free managed resources
                    if (m_inputDateDialog != null)
                    {
                        m_inputDateDialog.Dispose();
                        m_inputDateDialog = null;
                    }
                }

                m_disposed = true;
            }
        }

        #endregion

        #region Private data

        private InputDateDialog m_inputDateDialog;

        #endregion

        private bool m_disposed;
    }
}
