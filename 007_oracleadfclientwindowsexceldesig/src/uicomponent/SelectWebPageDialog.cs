/*
 * Implements the Select Web Page dialog. The constructor localizes the labels, shows the prefix,
 * fills the page list from the given folder and preselects the current page. The page list holds
 * paths relative to that folder, found by scanning it and every subfolder for .jspx and .jsf
 * files. OK is enabled only while a page is selected. SelectedPage is rebuilt on each read from
 * the prefix text and the selected entry, so a prefix edited after choosing a page is included,
 * and double-clicking a page closes the dialog with OK just as the OK button does.
 */
using System;
using System.IO;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
  /// <summary>
  /// The user interface for the Select Web Page dialog.
  /// </summary>
  internal sealed partial class SelectWebPageDialog : System.Windows.Forms.Form
  {
    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    internal SelectWebPageDialog( string title, string rootFolder, string pagePrefix, string page )
    {
      InitializeComponent();
      MsgUtils.ConfigureCulture( this );

      // Set the dialog values.
      this.Text = title;
      MsgUtils.SetOkCancelButtonText( m_btnOK, m_btnCancel );
      m_lblFolder.Text = DTResources.DialogsWebPagesFolder;
      m_lblPagePrefix.Text = DTResources.DialogsPagePrefix;
      m_lblChoosePage.Text = DTResources.DialogsChooseWebPage;

      // Display current data.
      m_tbPagePrefix.Text = pagePrefix;
      SelectedFolder = rootFolder;
      SetCurrentPage( page );

      // Runs last so that OK starts enabled only if the current page was found in the list.
      UpdateButtons();
    }

    #endregion


    #region Internal Properties

    /// <summary>
    /// The selected page name (with prefix) as defined by the user.
    /// </summary>
    internal string SelectedPage
    {
      get
      {
        // With no selection, callers get an empty string, never null.
        if ( m_lbPages.SelectedIndex == -1 )
        {
          return string.Empty;
        }
        else
        {
          return InternetUtils.CombineUri( m_tbPagePrefix.Text, m_lbPages.Items[ m_lbPages.SelectedIndex ].ToString(), true );
        }
      }
    }
    #endregion


    #region Private Properties

    private string SelectedFolder
    {
      get { return m_tbFolder.Text; }
      set
      {
        m_tbFolder.Text = value;
        InitializePageList( value );
      }
    }
    #endregion


    #region Private Methods

    private void InitializePageList( string pageFolder )
    {
      // Clearing first means a null or empty folder leaves an empty list.
      m_lbPages.Items.Clear();
      if ( string.IsNullOrEmpty( pageFolder ) )
      {
        return;
      }

      System.Collections.Generic.List<string> relativePaths = new System.Collections.Generic.List<string>();
      try
      {
        DirectoryInfo rootDir = new DirectoryInfo( pageFolder );
        string[] extensions = new string[] { "*.jspx", "*.jsf" };
        int rootFolderLength = pageFolder.Length;
        // All *.jspx files are listed before all *.jsf files.
        foreach ( string extension in extensions )
        {
          FileInfo[] webViews = rootDir.GetFiles( extension, SearchOption.AllDirectories );
          if ( webViews != null )
          {
            foreach ( FileInfo fi in webViews )
            {
              if ( fi != null && string.Equals( fi.Extension, extension.Substring( 1 ), StringComparison.OrdinalIgnoreCase ) )
              {
                // The folder text is cut off by length. For example, folder C:\web and file
                // C:\web\pages\a.jspx give \pages\a.jspx, which becomes /pages/a.jspx below; with
                // folder C:\web\ the result is pages/a.jspx.
                string relativePath = fi.FullName.Substring( rootFolderLength );
                relativePath = relativePath.Replace( @"\", @"/" );
                relativePaths.Add( relativePath );
              }
            }
          }
        }
      }
      catch ( Exception x )
      {
        // Paths collected before the exception are still shown, since AddRange runs after the
        // catch.
        SafeEventHandler.ProcessException( x );
      }
      m_lbPages.Items.AddRange( relativePaths.ToArray() );
    }

    private void SetCurrentPage( string page )
    {
      if ( string.IsNullOrEmpty( page ) )
      {
        return;
      }
      // The list was just refilled with nothing selected, so if no entry matches, nothing is
      // selected and OK stays disabled.
      m_lbPages.SelectedItem = GetPageWithoutPrefix( page );
    }

    private string GetPageWithoutPrefix( string qualifiedPage )
    {
      string prefix = m_tbPagePrefix.Text;
      string page = qualifiedPage;
      // Example: prefix /app and page /app/pages/a.jspx give /pages/a.jspx; a page that does not
      // start with the prefix is used unchanged.
      if ( !string.IsNullOrEmpty( prefix ) && page.StartsWith( prefix ) )
      {
        page = page.Substring( prefix.Length );
      }
      return page;
    }

    private void UpdateButtons()
    {
      m_btnOK.Enabled = ( m_lbPages.SelectedIndex != -1 );
    }
    #endregion


    #region Event Handlers

    /// <summary>
    /// Called when the selected item in m_lbPages is changed. Updates the buttons enabled state.
    /// </summary>
    private void HandlePagesSelectedIndexChanged( object sender, EventArgs e )
    {
      SafeEventHandler.Invoke( new Action( UpdateButtons ) );
    }

    /// <summary>
    /// Called when an item in m_lbPages is double-clicked.
    /// Closes the dialog with the selected web page.
    /// </summary>
    private void HandlePagesDoubleClick( object sender, EventArgs e )
    {
      SafeEventHandler.Invoke( delegate()
      {
        // A double-click can happen with nothing selected; the dialog then stays open.
        if ( m_lbPages.SelectedIndex == -1 )
        {
          return;
        }

        this.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.Close();
      } );
    }
    #endregion
  }
}
