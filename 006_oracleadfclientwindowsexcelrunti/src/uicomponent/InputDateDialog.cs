/*
 * Shows a month calendar popup over a worksheet cell and writes the picked date back into that
 * cell. The constructor starts the calendar on a given date, or today if none is given, and sets
 * the reading direction from the current culture. Picking a day builds a new value from that day
 * plus the start date's time of day. SetDateToCell then runs later through BeginInvoke: it
 * converts the value to the cell's data type, writes it into m_range, and always closes the form,
 * even if the write fails.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal sealed class InputDateDialog : PopupFormDialog
  {
    /// <summary>
    /// DateTime.Today has a time of midnight, so through this constructor the picked date is always
    /// written with a zero time part.
    /// </summary>
    internal InputDateDialog(ExcelRange range, string dataType) : this(range, DateTime.Today, dataType)
    {
    }

    internal InputDateDialog(ExcelRange range, DateTime startDateTime, string dataType) : base(range)
    {
      InitializeComponent();
      // This must follow InitializeComponent because it sets properties on m_monthCalendar, which
      // is still null before that call.
      ConfigureCulture();
      Text = RTResources.InputDateDialogText;
      m_startDateTime = startDateTime;
      // Opens the calendar with the start date selected, so the user sees the current value first.
      m_monthCalendar.SelectionStart = m_startDateTime;
      m_dataType = dataType;
    }

    private void ConfigureCulture()
    {
      // Both branches set the form and the calendar explicitly, so the layout never depends on the
      // designer's default direction.
      bool isRtl = CultureUtil.IsRightToLeft();
      if (isRtl)
      {
        RightToLeft = RightToLeft.Yes; // IDE auto generates form.RightToLeft=Inherit, but Inherit doesn't inherit to all the controls
        RightToLeftLayout = true; // Overriding to perform RightToLeft=true and RTL layout
        m_monthCalendar.RightToLeft = RightToLeft.Yes;
        m_monthCalendar.RightToLeftLayout = true;
      }
      else
      {
        RightToLeft = RightToLeft.No;
        RightToLeftLayout = false;
        m_monthCalendar.RightToLeft = RightToLeft.No;
        m_monthCalendar.RightToLeftLayout = false;
      }
    }

    private void HandleMonthCalendarDateSelected(object sender, DateRangeEventArgs e)
    {
      // Only year, month and day come from the calendar; the time and Kind come from
      // m_startDateTime. For example, a start value of 14:30:05 and a newly picked day give that
      // day at 14:30:05.
      DateTime newDateTime = new DateTime(m_monthCalendar.SelectionRange.Start.Year,
                                          m_monthCalendar.SelectionRange.Start.Month,
                                          m_monthCalendar.SelectionRange.Start.Day,
                                          m_startDateTime.Hour, m_startDateTime.Minute, m_startDateTime.Second,
                                          m_startDateTime.Millisecond, m_startDateTime.Kind);

      SetDateToCellDelegate setDateToCellDelegate = SetDateToCell;
      // Posting the write through BeginInvoke lets it run after the DateSelected handler has
      // returned, so the form is not closed from inside the calendar's own event.
      BeginInvoke(setDateToCellDelegate, new object[] { newDateTime });
    }

    /// <summary>
    /// Transfer the date selected in the Month Calendar dialog back into the original date cell from
    /// whence it was selected.
    /// </summary>
    /// <param name="newDateTime">
    /// The new date with the old time to transfer into the cell
    /// </param>
    private void SetDateToCell(DateTime newDateTime)
    {
      // The value goes through three conversions: DateTime to a spreadsheet serial number, then to
      // a canonical string for m_dataType, then to a US-format string, which is what is handed to
      // SetValue.
      var newValue = CellValueHelper.GetUSString(CellValueHelper.GetCanonicalStringFromCellValue(CellValueHelper.GetExcelSerialDate(newDateTime), m_dataType), m_dataType);
      UnhookEvents();
      try
      {
        Logger.CommonLogger.LogInfo("Setting chosen date value into cell: {0}", m_range);
        m_range.SetValue(newValue);
      }
      catch (Exception e)
      {
        // A failed write is only logged at verbose level and is not rethrown; the finally block
        // still closes the popup.
        Logger.CommonLogger.LogVerbose("Exception caught attempting to set date value into cell: {0} ({1} {2})",
                                m_range, e.GetType().Name, e.Message);
      }
      finally
      {
        // The close sits in finally so the popup never stays open after a selection, whether the
        // write succeeded or not.
        Close();
      }
    }

    /// <summary>
    /// Clean up resources that are being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
          components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      m_monthCalendar = new MonthCalendar();
      SuspendLayout();
      // 
      // m_monthCalendar
      // 
      m_monthCalendar.Location = new System.Drawing.Point(0, 0);
      m_monthCalendar.Margin = new Padding(0);
      m_monthCalendar.Name = "m_monthCalendar";
      m_monthCalendar.ShowTodayCircle = false;
      m_monthCalendar.TabIndex = 0;
      m_monthCalendar.MaxSelectionCount = 1;
      m_monthCalendar.DateSelected += new DateRangeEventHandler(HandleMonthCalendarDateSelected);
      // 
      // InputDateDialog
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      AutoSize = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      AutoValidate = AutoValidate.EnableAllowFocusChange;
      ClientSize = new System.Drawing.Size(94, 76);
      Controls.Add(m_monthCalendar);
      FormBorderStyle = FormBorderStyle.FixedToolWindow;
      KeyPreview = true;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "InputDateDialog";
      ShowIcon = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      Text = "Choose a date";
      ResumeLayout(false);
    }

    #endregion Windows Form Designer generated code

    /// <summary>
    /// Supplies the time of day and the DateTimeKind that are carried over onto whichever date is
    /// picked.
    /// </summary>
    private DateTime m_startDateTime;

    /// <summary>
    /// Passed unchanged to each CellValueHelper conversion to choose the cell's value format.
    /// </summary>
    private string m_dataType;

    /// <summary>
    /// Gives BeginInvoke a typed delegate, so SetDateToCell can be queued with its DateTime
    /// argument.
    /// </summary>
    private delegate void SetDateToCellDelegate(DateTime newDateTime);

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private MonthCalendar m_monthCalendar;
  }
}
