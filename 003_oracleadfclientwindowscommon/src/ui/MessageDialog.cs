/*
 * Shows a modal message box with an icon, a read-only message and a collapsible read-only details
 * box. The constructor fills the controls, records the designer height of the details box,
 * collapses it, and then fixes that collapsed size as the minimum size. The Details button toggles
 * between HideDetails and ShowDetails. These grow or shrink the form by the details-box height and
 * move the maximum height, so the form can be resized vertically only while expanded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common.ui
{
	/// <summary>
	/// This class implements a MessageBox-like dialog that allows us to
	/// show the error-trace along with the error.
	/// </summary>
	public class MessageDialog : Form
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="title">The window title.</param>
		/// <param name="message">The main error message.</param>
		/// <param name="details">The expanded-message, including error-codes,
		/// port-numbers, filenames, and other details.</param>
		/// <param name="icon">The bitmap to be displayed.</param>
		public MessageDialog(string title, string message,
			string details, MessageBoxIcon icon)
		{
			try
			{
				InitializeComponent();
				MsgUtils.ConfigureCulture(this);
				MsgUtils.SetOkCancelButtonText(m_btnOK, null);
				this.Text = title;
				this.AccessibleName = title;
				this.AccessibleDescription = message;
				m_tbMessage.Text = message;
				m_btnDetails.Text = res.CommonResources.DlgMsgDetailsButtonLabel;
				SetIcon(icon);
				// The designer height must be read before HideDetails runs, because it is the
				// floor that ShowDetails restores to.
				m_origDetailsTextboxHeight = m_tbDetails.Height;
				HideDetails();
				// This is set after collapsing, so the minimum is the collapsed size and not the
				// 441 by 327 designer client size.
				this.MinimumSize = this.Size;
				// With null details the button is both hidden and disabled, so the details box
				// stays collapsed for the whole life of the dialog.
				if (details == null)
				{
					m_btnDetails.Visible = false;
					m_btnDetails.Enabled = false;
				}
				else
				{
					m_tbDetails.Text = details;
				}
			}
			catch (Exception e)
			{
				// Failures are only logged, so the caller still gets a dialog, possibly with some
				// controls left at their designer text.
				Logger.CommonLogger.LogError(e, null);
			}
		}

		/// <summary>
		/// This is our event-handler for the "Details" button-click event.
		/// It displays the <code>details</code> textbox if it is currently
		/// hidden, or hide it if it is currently visible.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">args to this event.</param>
		private void HandleDetailsButtonClick(object sender, EventArgs e)
		{
			try
			{
				// The Visible state of the details box is the only toggle state kept.
				if (m_tbDetails.Visible)
				{
					HideDetails();
				}
				else
				{
					ShowDetails();
				}
			}
			catch (Exception ex)
			{
				Logger.CommonLogger.LogError(ex, null);
			}
		}

		/// <summary>
		/// Hide the textbox used for displaying the error-details.
		/// </summary>
		private void HideDetails()
		{
			// Saves the current height of the box, which may follow form resizes, so that the next
			// ShowDetails grows the form by the same amount.
			m_detailsTextboxHeight = m_tbDetails.Height;
			m_tbDetails.Visible = false;
			// Locking the maximum height to the collapsed height stops vertical resizing while
			// collapsed; the width may grow up to the primary screen's working width. With the
			// designer box of 223 pixels, the form loses 223 pixels of height.
			this.Height -= m_detailsTextboxHeight;
			var max = this.MaximumSize;
			max.Height = this.Height;
			max.Width = Screen.PrimaryScreen.WorkingArea.Width;
			this.MaximumSize = max;
		}

		/// <summary>
		/// Show the textbox used for displaying the error-details.
		/// </summary>
		private void ShowDetails()
		{
			// The maximum height is raised first; otherwise the Height increase below would be
			// clamped by the cap HideDetails set.
			var max = this.MaximumSize;
			var insideRect = Screen.PrimaryScreen.WorkingArea;
			max.Height = insideRect.Height;
			max.Width = Screen.PrimaryScreen.WorkingArea.Width;
			this.MaximumSize = max;
			// Never restores less than the designer height, so the box reopens at least 223 pixels
			// tall.
			if (m_detailsTextboxHeight < m_origDetailsTextboxHeight)
			{
				m_detailsTextboxHeight = m_origDetailsTextboxHeight;
			}
			this.Height += m_detailsTextboxHeight;
			m_tbDetails.Visible = true;
		}

		/// <summary>
		/// Show the bitmap.
		/// </summary>
		/// <param name="mbIcon">The bitmap.</param>
		private void SetIcon(MessageBoxIcon mbIcon)
		{
			Icon icon = null;
			// MessageBoxIcon.Error, Warning and Information share values with Hand, Exclamation
			// and Asterisk, so those names also land on these cases; any unlisted value leaves the
			// picture box empty.
			switch (mbIcon)
			{
				case MessageBoxIcon.Asterisk:
					icon = SystemIcons.Information;
					break;
				case MessageBoxIcon.Hand:
					icon = SystemIcons.Error;
					break;
				case MessageBoxIcon.Exclamation:
					icon = SystemIcons.Warning;
					break;
				case MessageBoxIcon.Question:
					icon = SystemIcons.Question;
					break;
				case MessageBoxIcon.None:
					break;
			}
			if (icon != null)
			{
				// The picture box shows an Image, so the icon is converted to a bitmap.
				Bitmap b = icon.ToBitmap();
				m_pictBox.Image = b;
			}
		}

		/// <summary>
		/// Dispose of our own components, then call base-class' Dispose()
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// This is part of the Windows Generated Code.  It initializes the
		/// member variables of this class.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_tbDetails = new System.Windows.Forms.TextBox();
			this.m_tbMessage = new System.Windows.Forms.TextBox();
			this.m_btnDetails = new System.Windows.Forms.Button();
			this.m_pictBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize) (this.m_pictBox))
				.BeginInit();
			this.SuspendLayout();
			// 
			// m_btnOK
			// 
			this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Top
					| System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.Location = new System.Drawing.Point(354, 63);
			this.m_btnOK.Name = "m_btnOK";
			this.m_btnOK.Size = new System.Drawing.Size(75, 23);
			this.m_btnOK.TabIndex = 1;
			this.m_btnOK.Text = "OK*";
			this.m_btnOK.UseVisualStyleBackColor = true;
			// 
			// m_tbDetails
			// 
			this.m_tbDetails.Anchor = ((System.Windows.Forms.AnchorStyles)
				((((System.Windows.Forms.AnchorStyles.Top
					| System.Windows.Forms.AnchorStyles.Bottom)
					| System.Windows.Forms.AnchorStyles.Left)
					| System.Windows.Forms.AnchorStyles.Right)));
			this.m_tbDetails.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_tbDetails.Location = new System.Drawing.Point(13, 92);
			this.m_tbDetails.Multiline = true;
			this.m_tbDetails.Name = "m_tbDetails";
			this.m_tbDetails.ReadOnly = true;
			this.m_tbDetails.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.m_tbDetails.Size = new System.Drawing.Size(416, 223);
			this.m_tbDetails.TabIndex = 3;
			// 
			// m_tbMessage
			// 
			this.m_tbMessage.Anchor = ((System.Windows.Forms.AnchorStyles)
				(((System.Windows.Forms.AnchorStyles.Top
					| System.Windows.Forms.AnchorStyles.Left)
					| System.Windows.Forms.AnchorStyles.Right)));
			this.m_tbMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.m_tbMessage.Location = new System.Drawing.Point(56, 13);
			this.m_tbMessage.Multiline = true;
			this.m_tbMessage.Name = "m_tbMessage";
			this.m_tbMessage.ReadOnly = true;
			this.m_tbMessage.Size = new System.Drawing.Size(373, 44);
			this.m_tbMessage.TabIndex = 0;
			this.m_tbMessage.TabStop = false;
			this.m_tbMessage.Text = "Message*";
			// 
			// m_btnDetails
			// 
			this.m_btnDetails.Location = new System.Drawing.Point(13, 63);
			this.m_btnDetails.Name = "m_btnDetails";
			this.m_btnDetails.Size = new System.Drawing.Size(75, 23);
			this.m_btnDetails.TabIndex = 2;
			this.m_btnDetails.Text = "Details*";
			this.m_btnDetails.UseVisualStyleBackColor = true;
			this.m_btnDetails.Click += this.HandleDetailsButtonClick;
			// 
			// m_pictBox
			// 
			this.m_pictBox.Location = new System.Drawing.Point(12, 12);
			this.m_pictBox.Name = "m_pictBox";
			this.m_pictBox.Size = new System.Drawing.Size(32, 32);
			this.m_pictBox.TabIndex = 9;
			this.m_pictBox.TabStop = false;
			// 
			// MessageDialog
			// 
			this.AcceptButton = this.m_btnOK;
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_btnOK;
			this.ClientSize = new System.Drawing.Size(441, 327);
			this.Controls.Add(this.m_pictBox);
			this.Controls.Add(this.m_btnDetails);
			this.Controls.Add(this.m_tbMessage);
			this.Controls.Add(this.m_tbDetails);
			this.Controls.Add(this.m_btnOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize) (this.m_pictBox))
				.EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private IContainer components;
		private Button m_btnOK;
		private TextBox m_tbDetails;
		private TextBox m_tbMessage;
		private Button m_btnDetails;
		private PictureBox m_pictBox;
		/// <summary>
		/// Height last recorded by HideDetails, added back by ShowDetails.
		/// </summary>
		private int m_detailsTextboxHeight;
		/// <summary>
		/// Designer height of the details box, the lower bound used by ShowDetails.
		/// </summary>
		private int m_origDetailsTextboxHeight;
	}
}
