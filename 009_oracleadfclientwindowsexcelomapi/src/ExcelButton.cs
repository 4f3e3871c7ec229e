/*
 * Wraps a VSTO sheet button so callers subscribe to a Clicked event that carries the wrapper
 * rather than the raw control. The underlying Click handler is attached only while at least one
 * subscriber exists. Subscription changes and click dispatch share one lock object. Removal goes
 * through the owning worksheet's button collection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Tools.Excel.Controls;

namespace oracle.adf.client.windows.excel.om.api
{
  public sealed class ExcelButton
  {
    #region Fields

    private ExcelWorksheet m_worksheet;
    /// <summary>
    /// Backing delegate for Clicked. It is null exactly when the VSTO Click handler is detached.
    /// </summary>
    private EventHandler<ExcelButtonEventArgs> PrivateClicked;
    private object LockEventHandler = new object();

    #endregion

    /// <summary>
    /// Only worksheet and vstoButton are checked; id may be null.
    /// </summary>
    internal ExcelButton(ExcelWorksheet worksheet, string id, Button vstoButton)
    {
      if (worksheet == null) { throw new ArgumentNullException("worksheet"); }
      if (vstoButton == null) { throw new ArgumentNullException("vstoButton"); }

      m_worksheet = worksheet;
      Id = id;
      VstoButton = vstoButton;
    }

    #region Properties

    // Internal

    internal Button VstoButton { get; private set; }
    internal string Id { get; private set; }

    // Public

    public ExcelRange TopLeftCell
    {
      get
      {
        return new ExcelRange(VstoButton.TopLeftCell);
      }
    }
    internal void SetLabel(string label)
    {
      VstoButton.Text = label;
    }

    #endregion

    #region Events
    public event EventHandler<ExcelButtonEventArgs> Clicked
    {
      add
      {
        lock(LockEventHandler)
        {
          // Attaches to the VSTO Click just before the first subscriber is added, so one handler
          // serves all subscribers.
          if (PrivateClicked == null)
          {
            VstoButton.Click += new EventHandler(HandleVstoButtonClick);
          }

          PrivateClicked += value;
        }
      }
      remove
      {
        lock (LockEventHandler)
        {
          PrivateClicked -= value;
          // The new delegate built for the same method and target compares equal to the one
          // attached in add, which is why this detaches it.
          if (PrivateClicked == null)
          {
            VstoButton.Click -= new EventHandler(HandleVstoButtonClick);
          }
        }
      }
    }

    private void HandleVstoButtonClick(object sender, EventArgs e)
    {
      EventHandler<ExcelButtonEventArgs> handler;
      // Copies the delegate under the lock and calls it outside, so subscribers can change during
      // the call without affecting it, and the lock isn't held while their code runs.
      lock(LockEventHandler)
      {
        handler = PrivateClicked;
      }
      if (handler != null)
      {
        SafeExcelEventHandler.Invoke(() => handler(this, new ExcelButtonEventArgs(this)));
      }
    }
    #endregion

    #region Methods
    public void Remove()
    {
      // Passes itself as a one-element list to the worksheet's collection.
      m_worksheet.Buttons.Remove(new List<ExcelButton>() { this });
    }

    public void Focus()
    {
      VstoButton.Focus();
    }
    #endregion

  }
}
