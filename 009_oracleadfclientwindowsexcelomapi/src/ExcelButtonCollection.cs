/*
 * Tracks the buttons of one worksheet in a dictionary keyed by button id, and bulk operations,
 * lookup and enumeration all work from that dictionary. Remove selects the owning sheet, takes
 * each known button out of both the dictionary and the sheet's VSTO ControlCollection, and then
 * reactivates the sheet that was active before. SuspendLayout and ResumeLayout are meant to be
 * called as a pair: the first records the active cell and the second reactivates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Tools.Excel;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    ///   A wrapper of ControlCollection.
    /// </summary>
    public sealed class ExcelButtonCollection : IEnumerable
    {
        /// <summary>
        /// Owning sheet; fixed by the constructor and never null.
        /// </summary>
        private ExcelWorksheet m_worksheet;
        private bool m_layoutSuspended;
        /// <summary>
        /// Cell captured by SuspendLayout and cleared by ResumeLayout.
        /// </summary>
        private ExcelRange m_activeCell;

        private Worksheet VstoWorksheet => m_worksheet.VstoWorksheet;

        /// <summary>
        ///   Refreshes all buttons in this collection.
        /// </summary>
        public void Refresh()
        {
            // Goes through GetEnumerator and casts each VstoButton to a Windows Forms Control; a
            // VstoButton that is not a Control throws InvalidCastException.
            foreach (ExcelButton btn in this)
            {
                ((System.Windows.Forms.Control)btn.VstoButton).Refresh();
            }
        }

        /// <summary>
        ///   Enables all buttons in this collection.
        /// </summary>
        public void Enable()
        {
            foreach (ExcelButton btn in this)
            {
                ((System.Windows.Forms.Control)btn.VstoButton).Enabled = true;
            }
        }

        /// <summary>
        ///   Finds a button by id in this collection.
        /// </summary>
        /// <param name="id">
        ///   the id of the button to find.
        /// </param>
        public ExcelButton FindButtonById(string id)
        {
            ExcelButton btn;
            // An unknown id yields null; a null id throws ArgumentNullException from the
            // dictionary.
            if (m_buttons.TryGetValue(id, out btn))
            {
                return btn;
            }

            return null;
        }

        /// <summary>
        ///   Removes the specified buttons in this collection.
        /// </summary>
        /// <param name="buttons">
        ///   the buttons to remove.
        /// </param>
        public void Remove(List<ExcelButton> buttons)
        {
            if (buttons == null)
            {
                throw new ArgumentNullException("buttons");
            }

            // An empty list returns before the sheet is selected, so the active sheet stays
            // unchanged.
            if (buttons.Count == 0)
            {
                return;
            }

            // The active sheet is read before Select so it can be restored afterwards.
            var currentWb = m_worksheet.Workbook.ActiveSheet;
            VstoWorksheet.Select(true);
            var controlCollection = VstoWorksheet.Controls;
            foreach (var btn in buttons)
            {
                // Ids not in the dictionary are skipped; if a button appears twice in the list,
                // the first pass removes its key and the second is skipped.
                if (m_buttons.ContainsKey(btn.Id))
                {
                    RemoveExcelButton(controlCollection, btn);
                }
            }

            // The sheet active beforehand is activated again only when it is not this collection's
            // sheet.
            if (!m_worksheet.Equals(currentWb))
            {
                // notice: when we restore the workbook on the previous state, the activeSheet could 
                // have changed, make sure that it's not the case.
                currentWb.Activate();
            }
        }

        /// <summary>
        ///   Adds a button over the specified range, replacing the button that has the same id.
        /// </summary>
        /// <param name="range">the cell the button covers</param>
        /// <param name="id">the id of the button</param>
        /// <param name="label">the button's caption</param>
        /// <param name="clickHandler">subscribed to the new button's Clicked event</param>
        public ExcelButton AddOrReplaceButton(ExcelRange range, string id, string label,
                                              EventHandler<ExcelButtonEventArgs> clickHandler)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            var controlCollection = VstoWorksheet.Controls;
            ExcelButton oldButton;
            if (m_buttons.TryGetValue(id, out oldButton))
            {
                RemoveExcelButton(controlCollection, oldButton);
            }

            var btn = new ExcelButton(m_worksheet, id, controlCollection.AddButton(range.InteropRange, id));
            btn.SetLabel(label);
            btn.Clicked += clickHandler;
            m_buttons[id] = btn;
            Logger.CommonLogger.LogVerbose("added VSTO button: {0}.", id);
            return btn;
        }

        /// <summary>
        ///   Suspend layout of this collection.
        /// </summary>
        public void SuspendLayout()
        {
            m_layoutSuspended = true;
            // Records the application-wide active cell so ResumeLayout can return to it.
            m_activeCell = ExcelApplication.Instance.GetActiveCell();
        }

        /// <summary>
        ///   Resume layout of this collection.
        /// </summary>
        public void ResumeLayout()
        {
            m_layoutSuspended = false;
            // Calling ResumeLayout without SuspendLayout only clears the flag, since no cell was
            // captured.
            if (m_activeCell != null)
            {
                m_activeCell.Activate();
            }
            m_activeCell = null;
        }

        /// <summary>
        ///   Returns an enumerator of all buttons in this collection.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // Yields the dictionary values in dictionary order; changing the dictionary during
            // enumeration makes the next step throw InvalidOperationException.
            foreach (var button in m_buttons.Values)
            {
                yield return button;
            }
        }

        #region private members

        private Dictionary<string, ExcelButton> m_buttons = new Dictionary<string, ExcelButton>();

        #endregion

        #region constructors

        /// <summary>
        ///   Creates a new ExcelButtonCollection.
        /// </summary>
        internal ExcelButtonCollection(ExcelWorksheet worksheet)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            m_worksheet = worksheet;
        }

        #endregion

        #region private methods

        private void RemoveExcelButton(ControlCollection controlCollection, ExcelButton btnToRemove)
        {
            // The button leaves the dictionary before the VSTO control is removed from the sheet.
            m_buttons.Remove(btnToRemove.Id);
            controlCollection.Remove(btnToRemove.VstoButton);
            Logger.CommonLogger.LogVerbose("removed VSTO button: {0}.", btnToRemove.Id);
        }

        #endregion
    }
}
