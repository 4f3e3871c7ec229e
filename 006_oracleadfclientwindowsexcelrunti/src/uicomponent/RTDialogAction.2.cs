using System;
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.http;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Represents a runtime <code>Dialog</code> instance.
  /// </summary>
  internal sealed class RTDialogAction : RTAction
  {
    /// <summary>
    /// Creates a new <code>RTDialogAction</code>.
    /// </summary>
    /// <param name="runtimeWorksheet">runtime worksheet of this action set instance</param>
    /// <param name="dialog">metadata <code>Dialog</code> instance</param>
    /// <param name="parent">runtime action collection instance</param>
    public RTDialogAction(RuntimeWorksheet runtimeWorksheet,
                          Dialog dialog,
                          RTActionCollection parent)
      : base(runtimeWorksheet,dialog,parent)
    {
      TitleExpression = CreateRTLabelExpression(dialog.Title,"Dialog.Title");
      DialogCompDef = dialog;
    }

    /// <summary>
    /// Invokes this runtime dialog action instance.
    /// </summary>
    /// <returns>the action result</returns>
    public override ActionResult Invoke()
    {
      ActionResult result = ActionResult.Succeeded;
      oracle.adf.client.windows.common.MainThreadHelper.InvokeOnMainThread(()=>
      {
        if (!ShowDialog(out bool needsSyncModel))
        {
          Logger.CommonLogger.LogVerbose("dialog cancelled");
          result = ActionResult.Aborted;
          return;
        }
        if (needsSyncModel)
        {
          ActionSet.NeedsSyncModel = true;
        }
      });
      return result;
    }

    internal const string HeadlessShowPopupResult = "ShowPopup.Result";

    /// <summary>
    /// Binds this runtime action instance.
    /// </summary>
    public override void Bind()
    {
      if (TitleExpression != null)
      {
        TitleExpression.Bind();
      }
    }

    /// <summary>
    /// Traces the activity of this action.
    /// </summary>
    /// <returns>trace string</returns>
    public override string ToString()
    {
      string title = GetTitle(null) ?? "Dialog";
      return string.Format("{0} {1} ({2})",title,Page,DialogCompDef.Target);
    }

    /// <summary>
    /// Displays either the task pane or the popup window.
    /// </summary>
    /// <param name="needsSyncModel">set to true if model sync needed after dialog (output)</param>
    /// <returns>true if the action is not canceled</returns>
    private bool ShowDialog(out bool needsSyncModel)
    {
      needsSyncModel = false;
      string page = GetPage();
      if (page == null)
      {
        Logger.CommonLogger.LogVerbose("Found null/empty/whitespace-only Page property in Dialog action: {0} in sheet: {1}. Check for misconfiguration",ActionSet.ContextLabel,RuntimeWorksheet.Worksheet);
        return true;
      }
      Dialog dialog = DialogCompDef;
      string url = CreateURL(RuntimeWorksheet.Controller.WebAppRootUrl,page,dialog.ShareFrame,out bool isAdfUrl);
      Logger.CommonLogger.LogVerbose("created URL for Dialog: {0}, (isWebApp: {1}, target: {2}, share: {3})",url,isAdfUrl,dialog.Target,dialog.ShareFrame);
      if (dialog.Target == DialogTarget.taskpane)
      {
        ShowTaskPane(url,isAdfUrl);
        return true;
      }
      if (dialog.Target == DialogTarget.popup)
      {
        return ShowPopup(url,isAdfUrl,out needsSyncModel);
      }
      throw new NotImplementedException("dialog.Target="+dialog.Target);
    }

    /// <summary>
    /// Displays the task pane for the given url.
    /// </summary>
    /// <param name="url">the url</param>
    /// <param name="isWebAppUrl">whether url is a web app url</param>
    private void ShowTaskPane(string url,bool isWebAppUrl)
    {
      if (!string.IsNullOrEmpty(url))
      {
        DoTamperCheckIfNeeded(url,DialogCompDef.ShareFrame,isWebAppUrl);
        string title = GetTitle(string.Empty);
        string id = GetIdForTaskPane(url,title);
        RuntimeWorksheet.RegisterAndShowWebBrowserTaskPane(id,title,url);
      }
    }

    /// <summary>
    /// Displays the popup window for the given URL.
    /// </summary>
    /// <param name="url">page request URL</param>
    /// <param name="isWebAppUrl">whether the URL is a ADF web app URL</param>
    /// <param name="needsSyncModel">true if need to sync model after invoking action (output)</param>
    /// <returns>true when user clicked OK; false otherwise</returns>
    private bool ShowPopup(string url,bool isWebAppUrl,out bool needsSyncModel)
    {
      var title = GetTitle(null);
      WindowSize windowSize = GetPopupSize();
      // Ensure that we've actually loaded the WebView2 control
      RuntimeWorksheet.Controller.EnsureWebBrowser();
      
      Logger.CommonLogger.LogVerbose("Using WebView2-based browser control for dialog: {0}", Page);
      var form = new WebView2ModalDialogAction(title, windowSize.Width, windowSize.Height);
      try
      {
        string urlToCheck = url ?? RuntimeWorksheet.Controller.WebAppRootUrl;
        DoTamperCheckIfNeeded(urlToCheck,DialogCompDef.ShareFrame,isWebAppUrl);
        if (!ActionSet.PreDialog())
        {
          needsSyncModel = false;
          Logger.CommonLogger.LogVerbose("user canceled before displaying Dialog in action");
          return false;
        }

        AdjustPopupLayout(form);

        form.ShowDialogWithUrl(url,Page);
        bool retVal = form.Continue;
        ClientInfo.Instance.Headless.Properties.Set(HeadlessShowPopupResult,retVal?"Continue":"Abort");
        ActionSet.PostDialog(retVal ? RTAction.ActionResult.Succeeded : RTAction.ActionResult.Aborted);
        needsSyncModel = (url == null) | isWebAppUrl; // local/inline file action dialogs could have changed values (DialogOutput) in memory
        ActionSet.DialogValuesMap = form.DialogValuesMap;
        return retVal;
      }
      finally
      {
        form.Dispose();
      }
    }

    /// <summary>
    /// Does a tamper check by syncing the model, unless the URL is a shared-frame web app URL
    /// or the tamper check has already been done.
    /// </summary>
    /// <param name="url">the URL to check; used for logging</param>
    /// <param name="shareFrame">whether share frame is pressed</param>
    /// <param name="isWebAppUrl">whether the URL is a web app URL</param>
    private void DoTamperCheckIfNeeded(string url,bool shareFrame,bool isWebAppUrl)
    {
      if (shareFrame && isWebAppUrl)
      { // trusted response from our web app
        return;
      }
      if (RuntimeWorksheet.Controller.TamperCheckStatus != TamperCheckStatus.NotDone)
      {
        return;
      }
      Logger.CommonLogger.LogVerbose("Need to check for tampering before showing dialog: {0}",url);
      RuntimeWorksheet.BindingContainer.SyncModel(false);
    }

    /// <summary>
    /// Gets the <code>Page</code> for this instance.
    /// </summary>
    /// <value>
    /// the trimmed <code>Page</code> for this instance, or null if missing or blank
    /// </value>
    private string Page
    {
      get
      {
        DialogPage dialogPage = DialogCompDef.Page;
        if (dialogPage == null || dialogPage.Page == null)
        {
          return null;
        }
        string page = dialogPage.Page.Trim();
        return page.Length != 0 ? page : null;
      }
    }
    
    /// <summary>
    /// Creates a <code>URL</code> instance out of the page path in the <code>Dialog</code>
    /// metadata object. It makes sure to call into the appropriate API if the URL is a
    /// web app URL so tracking info is appropriately initialized for the backhand persistence
    /// mechanism.
    /// </summary>
    /// <param name="webAppRoot">the web application root</param>
    /// <param name="page">URL of the page to navigate to</param>
    /// <param name="shareFrame">whether urld is to be framed</param> 
    /// <param name="isWebAppUrl">whether URL is a web app URL (output)</param>
    /// <returns> URL instance or null if no url can be created</returns>
    private string CreateURL(string webAppRoot,string page,bool shareFrame,out bool isWebAppUrl)
    {
      isWebAppUrl = false;

      string url = page;
      if (string.IsNullOrEmpty(url))
      {
        return null;
      }
      if (!IsWebAppUrl(url))
      {
        return url;
      }
      isWebAppUrl = true;
      if (shareFrame)
      {
        url = CreateURLForSharedFrame(url);
      }
      return InternetUtils.CombineUri(webAppRoot,url);
    }

    private static bool IsWebAppUrl(string page)
    {
      if (string.IsNullOrEmpty(page))
      {
        return false;
      }
      if (page.IndexOf("http:",StringComparison.OrdinalIgnoreCase)==0 || 
          page.IndexOf("https:",StringComparison.OrdinalIgnoreCase)==0 ||
          page.IndexOf("file:",StringComparison.OrdinalIgnoreCase)==0)
      {
        return false;
      }
      return true;
    }
    
    /// <summary>
    /// Rewrite url to adjust for shared frame context. First we save the destination URL for the
    /// share case where the UA RenderKit does a 'view -> view' navigation (due to the use of a framed
    /// UA page that calls an action dialog). Then we need to prefix the page URL with the parent frame
    /// state parameter name:value pair so it is framed correctly by the view root controller.
    /// </summary>
    /// <param name="url">destination page URL</param>
    /// <returns>shared frame destination page URL</returns>
    private string CreateURLForSharedFrame(string url)
    {
      string encodedUrlParams = RuntimeWorksheet.BindingContainer.GetEncodedURL(url);
      if (!string.IsNullOrEmpty(encodedUrlParams))
      {
        return encodedUrlParams;
      }
      return url;
    }

    /// <summary>
    /// Adjusts the popup layout.
    /// </summary>
    /// <param name="modalDialogActionInfo">the headed action info</param>
    private void AdjustPopupLayout(ModalDialogActionFormWrapper modalDialogActionInfo)
    {
      if (UsingLateBoundProperties)
      {
        Point location = LateBoundPropertyProvider.GetDialogLocation(modalDialogActionInfo.WebPageForm);
        Logger.CommonLogger.LogVerbose("using popup location: {0}",location);
        modalDialogActionInfo.SetLocation(location);
        modalDialogActionInfo.ShouldResizeToFit = LateBoundPropertyProvider.GetResizeToFit();
        modalDialogActionInfo.IsResizableByUser = LateBoundPropertyProvider.GetIsResizableByUser();
      }
    }

    /// <summary>
    /// Checks and returns whether the dialog component references late-bound properties
    /// (Dialog or Transaction)
    /// </summary>
    /// <value>
    /// true if late bound properties; false otherwise
    /// </value>
    private bool UsingLateBoundProperties
    {
      get
      {
        if (!m_haveCheckedLateBoundProperties)
        {
          m_usingLateBoundProperties = ActionSet.Owner is PropertyProvider;
          Logger.CommonLogger.LogVerbose("using late bound properties: {0}",m_usingLateBoundProperties);
          m_haveCheckedLateBoundProperties = true;
        }
        return m_usingLateBoundProperties;
      }
    }

    private PropertyProvider LateBoundPropertyProvider => (PropertyProvider) ActionSet.Owner;

    //  provides access to late-bound properties
    internal interface PropertyProvider
    {
      /// <summary>
      /// Gets the dialog page.
      /// </summary>
      /// <returns>
      /// the dialog page
      /// </returns>
      string GetDialogPage();

      /// <summary>
      /// Gets the dialog window size.
      /// </summary>
      /// <returns>
      /// the dialog window size
      /// </returns>
      WindowSize GetDialogWindowSize();

      /// <summary>
      /// Gets the dialog location.
      /// </summary>
      /// <param name="form">the form</param>
      /// <returns>
      /// the dialog location
      /// </returns>
      Point GetDialogLocation(Form form);

      /// <summary>
      /// Tells whether users can resize dialog
      /// </summary>
      /// <returns> true or false
      /// </returns>
      bool GetIsResizableByUser();
      
      /// <summary>
      /// Gets whether the form needs to resize to fit.
      /// </summary>
      /// <returns>
      /// true or false
      /// </returns>
      bool GetResizeToFit();
    }

    public override bool IsServerAction => IsWebAppUrl(GetPage());

    internal override bool NeedsServerRowPositioning
    {
      get
      {
        bool needsPositioning = IsRowLevel && IsWebAppUrl(Page);
        Logger.CommonLogger.LogVerbose("needs server row positioning: {0}",needsPositioning);
        return needsPositioning;
      }
    }

    internal override bool ChangesRowModel => IsRowLevel && IsWebAppUrl(Page); // Client/UA action (back to us)

    //  id supplied to task pane manager for this Web browser task pane.
    private string GetIdForTaskPane(string url,string title)
    {
      string sheetName;
      if (ActionSet.Owner is RTComponent)
      {
        sheetName = (ActionSet.Owner as RTComponent).Id;
      }
      else
      {
        sheetName = string.Empty;
      }
      string urlString = url;
      string titleString = title ?? string.Empty;
      return string.Format("{0}_{1}_{2}",sheetName,urlString,titleString);
    }

    internal override bool IsExemptFromErrorProcessing()
    {
      return false;
    }

    /// <summary>
    /// Returns the title for this dialog, or a caller supplied default value if the title
    /// is missing or null.
    /// </summary>
    /// <param name="retValIfMissing">what to return if title is missing</param>
    /// <returns>title or retValIfMissing</returns>
    private string GetTitle(string retValIfMissing)
    {
      return TitleExpression == null || string.IsNullOrEmpty(TitleExpression.Value) ? retValIfMissing : TitleExpression.Value;
    }

    private RTLabelExpression TitleExpression { get; set; }

    private Dialog DialogCompDef { get; set; }

    private string GetPage()
    {
      if (UsingLateBoundProperties)
      {
        string page = LateBoundPropertyProvider.GetDialogPage();
        Logger.CommonLogger.LogVerbose("using late bound page: {0}",page);
        return page;
      }
      return Page;
    }

    private WindowSize GetPopupSize()
    {
      WindowSize popupSize;
      if (UsingLateBoundProperties)
      {
        Logger.CommonLogger.LogVerbose("using late bound popup size");
        popupSize = LateBoundPropertyProvider.GetDialogWindowSize();
      }
      else
      {
        popupSize = DialogCompDef.WindowSize;
      }
      Logger.CommonLogger.LogVerbose("using popup size; width: {0}, height: {1}",popupSize.Width,popupSize.Height);
      return popupSize;
    }

    private bool m_haveCheckedLateBoundProperties;
    private bool m_usingLateBoundProperties;

    internal bool IsModal => DialogCompDef.Target == DialogTarget.popup;
  }
}
