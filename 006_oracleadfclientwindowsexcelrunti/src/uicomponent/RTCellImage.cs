/*
 * Shows a web image anchored at a component's origin cell, or writes its short description into
 * that cell when no image could be added. InitializeUI builds an absolute http or https URL from
 * the definition's Source; a relative source is joined to the web application root. It then asks
 * the worksheet to add the image at the cell's top-left corner, named by the component Id.
 * Terminate deletes that shape by Id, or clears the fallback text if no shape was deleted. The URL
 * and the description are each computed only once and then reused.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal sealed class RTCellImage : RTCellComponent, ISubcomponentOwner
  {
    internal RTCellImage(RuntimeWorksheet runtimeWorksheet, CellImageDefCache defCache)
      : base(runtimeWorksheet, defCache)
    {
      m_cellImageDefCache = defCache;
    }

    #region IBindable Members

    public override void Bind()
    {
    }

    #endregion

    #region IVisualComponent Members

    private string Description
    {
      get
      {
        // The result is cached on first use. A missing ShortDesc is cached as an empty string, so
        // the expression is never built for it.
        if (m_description != null)
          return m_description;

        if (CellImageCompDef.ShortDesc == null)
        {
          m_description = string.Empty;
          return m_description;
        }

        // The expression is created, named and bound here on demand, because this component's own
        // Bind does nothing.
        var descriptionExpression = new RTStringExpression(RuntimeWorksheet, this, CellImageCompDef.ShortDesc);
        descriptionExpression.PropertyName = "ShortDesc";
        descriptionExpression.Bind();

        m_description = descriptionExpression.Value;
        return m_description;
      }
    }

    public override string Id
    {
      get { return CellImageCompDef.ComponentID; }
    }

    #endregion

    #region ISubcomponentOwner Members

    internal override bool TransferSheetDataToModel(bool changesOnly)
    {
      return false; // Nothing to do
    }

    internal override void TransferModelDataToSheet()
    {
    }

    public override void InitializeUI()
    {
      if (!RenderImage())
      {
        // Falls back to text when there is no usable URL or AddImage returns false.
        m_cellImageDefCache.SheetOriginCell.Value2 = Description;
      }
    }

    public override void Terminate()
    {
      bool imageDeleted = RuntimeWorksheet.Worksheet.DeleteShape(Id);

      ExcelRange originCell = m_cellImageDefCache.SheetOriginCell;
      // If no shape with this Id was deleted, the cell may hold the fallback label, so that text
      // is cleared instead.
      if (!imageDeleted && originCell != null)
      {
        originCell.Value2 = string.Empty; // clear label
      }
    }

    private bool RenderImage()
    {
      // A failed creation leaves m_url null, so the URL is rebuilt and its errors are logged again
      // on each later call.
      if (m_url == null)
      {
        m_url = CreateUrl(RuntimeWorksheet.Controller.WebAppRootUrl, CellImageCompDef.Source, Id, CellOrigin);
      }
      if (m_url != null)
      {
        ExcelRange originCell = m_cellImageDefCache.SheetOriginCell;
        return RuntimeWorksheet.Worksheet.AddImage(m_url, originCell.Left, originCell.Top, Description, Id);
      }
      return false;
    }

    private static Uri CreateUrl(string webAppRoot, string sourceUrl, string compID, ExcelRange compLoc)
    {
      if (string.IsNullOrWhiteSpace(sourceUrl))
      {
        return null;
      }

      Logger.CommonLogger.LogVerbose("creating url from given web app root: {0} and source: {1}", webAppRoot, sourceUrl);
      // Surrounding spaces and any leading slashes are removed. For example, " /img/a.png "
      // becomes "img/a.png", so joining it to a root that ends in a slash still yields exactly one
      // slash between the parts.
      string trimmedSource = sourceUrl.Trim().TrimStart('/');
      try
      {
        Uri tmpUri = new Uri(trimmedSource, UriKind.RelativeOrAbsolute);
        if (!tmpUri.IsAbsoluteUri)
        {
          // Relative sources become absolute by joining them to the web application root with its
          // trailing slashes trimmed.
          tmpUri = new Uri(webAppRoot.TrimEnd('/') + '/' + trimmedSource, UriKind.Absolute);
        }
        // Only http and https are accepted. Any other scheme, such as file, is logged as
        // unsupported and ends in a null result.
        if (IsSupportedAbsoluteUrl(tmpUri))
        {
          return tmpUri;
        }

        Logger.CommonLogger.LogError(RTErrors.UnsupportedSourceSchemeError.GetMessage(tmpUri.AbsoluteUri));
      }
      catch (UriFormatException e)
      {
        // Both failure paths fall through to the verbose log below and return null, so callers
        // never see the exception.
        Logger.CommonLogger.LogError(new RTErrors.InvalidUrlException(e, sourceUrl).Message);
      }

      Logger.CommonLogger.LogVerbose("Error encountered in creating URL for Image {0} at {1}", compID, compLoc);
      return null;
    }

    private static Boolean IsSupportedAbsoluteUrl(Uri uri)
    {
      return Uri.UriSchemeHttp.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase) ||
             Uri.UriSchemeHttps.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase);
    }

    public ExcelRange CellOrigin
    {
      get { return m_cellImageDefCache.SheetOriginCell; }
    }

    private ImageDef CellImageCompDef
    {
      get { return m_cellImageDefCache.CellImageDef; }
    }

    #endregion

    #region Member Fields

    private string m_description;
    private Uri m_url;

    private CellImageDefCache m_cellImageDefCache;

    #endregion
  }
}
