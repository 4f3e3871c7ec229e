/*
 * Lists the .jspx and .jsf pages found anywhere under a root folder as paths relative to it, and
 * returns the chosen one joined to an editable prefix that defaults to "/faces". The constructor
 * sets the prefix before loading the folder and only then preselects the given page. Preselection
 * strips that prefix and looks the rest up in the freshly filled list, so this order is required.
 */
using System;
using System.IO;
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
  /// <summary>
  /// Custom Dialog for choosing a web page.
  /// </summary>
  internal sealed class SelectWebPageDialog
    : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button m_btnOK;
    private System.Windows.Forms.Label m_lblChoosePage;
    private System.Windows.Forms.Button m_btnCancel;
    private System.Windows.Forms.ListBox m_lbPages;
    private System.Windows.Forms.Label m_lblFolder;
    private System.Windows.Forms.TextBox m_tbFolder;
    private System.Windows.Forms.Label m_lblPagePrefix;
    private System.Windows.Forms.TextBox m_tbPagePrefix;

    /// <summary>
    /// Dispose the member components of this form.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      if(disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.m_btnOK = new System.Windows.Forms.Button();
      this.m_lblChoosePage = new System.Windows.Forms.Label();
      this.m_btnCancel = new System.Windows.Forms.Button();
      this.m_lbPages = new System.Windows.Forms.ListBox();
      this.m_lblFolder = new System.Windows.Forms.Label();
      this.m_tbFolder = new System.Windows.Forms.TextBox();
      this.m_lblPagePrefix = new System.Windows.Forms.Label();
      this.m_tbPagePrefix = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // m_btnOK
      // 
      this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.m_btnOK.Location = new System.Drawing.Point(267, 250);
      this.m_btnOK.Name = "m_btnOK";
      this.m_btnOK.Size = new System.Drawing.Size(75, 23);
      this.m_btnOK.TabIndex = 6;
      this.m_btnOK.Text = "OK";
      this.m_btnOK.UseVisualStyleBackColor = true;
      // 
      // m_lblChoosePage
      // 
      this.m_lblChoosePage.AutoSize = true;
      this.m_lblChoosePage.Location = new System.Drawing.Point(16, 94);
      this.m_lblChoosePage.Name = "m_lblChoosePage";
      this.m_lblChoosePage.Size = new System.Drawing.Size(71, 13);
      this.m_lblChoosePage.TabIndex = 4;
      this.m_lblChoosePage.Text = "Choose Page";
      // 
      // m_btnCancel
      // 
      this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_btnCancel.Location = new System.Drawing.Point(348, 250);
      this.m_btnCancel.Name = "m_btnCancel";
      this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
      this.m_btnCancel.TabIndex = 7;
      this.m_btnCancel.Text = "Cancel";
      this.m_btnCancel.UseVisualStyleBackColor = true;
      // 
      // m_lbPages
      // 
      this.m_lbPages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_lbPages.FormattingEnabled = true;
      this.m_lbPages.HorizontalScrollbar = true;
      this.m_lbPages.Location = new System.Drawing.Point(16, 114);
      this.m_lbPages.Name = "m_lbPages";
      this.m_lbPages.Size = new System.Drawing.Size(407, 121);
      this.m_lbPages.TabIndex = 5;
      this.m_lbPages.SelectedIndexChanged += new System.EventHandler(this.HandlePagesSelectedIndexChanged);
      this.m_lbPages.DoubleClick += new System.EventHandler(this.HandlePagesDoubleClick);
      // 
      // m_lblFolder
      // 
      this.m_lblFolder.AutoSize = true;
      this.m_lblFolder.Location = new System.Drawing.Point(16, 13);
      this.m_lblFolder.Name = "m_lblFolder";
      this.m_lblFolder.Size = new System.Drawing.Size(95, 13);
      this.m_lblFolder.TabIndex = 0;
      this.m_lblFolder.Text = "Web Pages folder:";
      // 
      // m_tbFolder
      // 
      this.m_tbFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_tbFolder.Location = new System.Drawing.Point(16, 30);
      this.m_tbFolder.Name = "m_tbFolder";
      this.m_tbFolder.ReadOnly = true;
      this.m_tbFolder.Size = new System.Drawing.Size(407, 20);
      this.m_tbFolder.TabIndex = 1;
      // 
      // m_lblPagePrefix
      // 
      this.m_lblPagePrefix.AutoSize = true;
      this.m_lblPagePrefix.Location = new System.Drawing.Point(16, 53);
      this.m_lblPagePrefix.Name = "m_lblPagePrefix";
      this.m_lblPagePrefix.Size = new System.Drawing.Size(36, 13);
      this.m_lblPagePrefix.TabIndex = 2;
      this.m_lblPagePrefix.Text = "Prefix:";
      // 
      // m_tbPagePrefix
      // 
      this.m_tbPagePrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_tbPagePrefix.Location = new System.Drawing.Point(16, 69);
      this.m_tbPagePrefix.Name = "m_tbPagePrefix";
      this.m_tbPagePrefix.Size = new System.Drawing.Size(407, 20);
      this.m_tbPagePrefix.TabIndex = 3;
      // 
      // SelectWebPageDialog
      // 
      this.AcceptButton = this.m_btnOK;
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.m_btnCancel;
      this.ClientSize = new System.Drawing.Size(435, 285);
      this.Controls.Add(this.m_tbPagePrefix);
      this.Controls.Add(this.m_lblPagePrefix);
      this.Controls.Add(this.m_tbFolder);
      this.Controls.Add(this.m_lblFolder);
      this.Controls.Add(this.m_lbPages);
      this.Controls.Add(this.m_btnCancel);
      this.Controls.Add(this.m_lblChoosePage);
      this.Controls.Add(this.m_btnOK);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(300, 300);
      this.Name = "SelectWebPageDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Select Web Page";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    internal SelectWebPageDialog(string title, string rootFolder, string page)
    {
      InitializeComponent();

      MsgUtils.ConfigureCulture(this);
      this.Text = title;
      MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
      m_lblFolder.Text = DTResources.DialogsWebPagesFolder;
      m_lblPagePrefix.Text = DTResources.DialogsPagePrefix;
      m_lblChoosePage.Text = DTResources.DialogsChooseWebPage;
      //Default prefix to faces context.
      m_tbPagePrefix.Text = "/faces";
      SelectedFolder = rootFolder;
      this.SetCurrentPage(page);

      this.UpdateButtons();
    }

    internal String SelectedPage
    {
      get
      {
        if(m_lbPages.SelectedIndex == -1)
        {
          return string.Empty;
        }
        // Joins the prefix text with the relative page through InternetUtils.CombineUri. The
        // prefix box is read at call time, so the user's edits apply.
        return InternetUtils.CombineUri(m_tbPagePrefix.Text,m_lbPages.Items[m_lbPages.SelectedIndex].ToString(),true);
      }
    }

    private String SelectedFolder
    {
      set 
      { 
        m_tbFolder.Text = value;
        // Setting the folder reloads the page list, which also clears any selection.
        InitializePageList(value);
      }
    }

    private void InitializePageList(String pageFolder)
    {
      m_lbPages.Items.Clear();
      if(string.IsNullOrEmpty(pageFolder))
      {
        return;
      }
      List<string> filteredPages = new List<string>();

      try
      {
        DirectoryInfo parent = new DirectoryInfo(pageFolder);
        string[] patterns = { "*.jspx", "*.jsf" };
        // Trimming this many characters from each full path gives the relative path. For example,
        // folder C:\web and file C:\web\sub\a.jspx give \sub\a.jspx, then /sub/a.jspx; a folder
        // given with a trailing backslash yields sub/a.jspx without the leading slash.
        int pageFolderLength = pageFolder.Length;
        foreach(String pattern in patterns)
        {
          // All .jspx pages are listed before any .jsf page, and each group keeps the order
          // GetFiles returns.
          FileInfo[] pages = parent.GetFiles(pattern, SearchOption.AllDirectories);
          if(pages != null)
          {
            foreach(FileInfo page in pages)
            {
              if(page != null && string.Equals(page.Extension, pattern.Substring(1), StringComparison.OrdinalIgnoreCase))
              {
                String relativePage = page.FullName.Substring(pageFolderLength);
                relativePage = relativePage.Replace("\\", "/");
                filteredPages.Add(relativePage);
              }
            }
          }
        }
      }
      catch(Exception e)
      {
        // Pages gathered before a failure are still added below, since the list is filled after
        // the catch.
        SafeEventHandler.ProcessException(e);
      }
      m_lbPages.Items.AddRange(filteredPages.ToArray());
    }

    private void SetCurrentPage(String page)
    {
      if(string.IsNullOrEmpty(page))
        return;

      // A page that is not in the list leaves it unselected, so OK stays disabled.
      m_lbPages.SelectedItem = this.GetPageWithoutPrefix(page);
    }

    private String GetPageWithoutPrefix(String qualifiedPage)
    {
      String prefix = m_tbPagePrefix.Text;
      String page = qualifiedPage;

      // The match is case-sensitive: with prefix /faces, /faces/sub/a.jspx becomes /sub/a.jspx,
      // while /Faces/sub/a.jspx is kept whole and then not found.
      if(!string.IsNullOrEmpty(prefix) && page.StartsWith(prefix))
        page = page.Substring(prefix.Length);

      return page;
    }

    private void UpdateButtons()
    {
      m_btnOK.Enabled = m_lbPages.SelectedIndex != -1;
    }

    private void HandlePagesSelectedIndexChanged(object sender, EventArgs e)
    {
      SafeEventHandler.Invoke(() => this.UpdateButtons());
    }

    private void HandlePagesDoubleClick(object sender, EventArgs e)
    {
      SafeEventHandler.Invoke(() =>
        {
          if(m_lbPages.SelectedIndex == -1)
            return;

          this.DialogResult = System.Windows.Forms.DialogResult.OK;
          this.Close();
        });
    }
  }
}
