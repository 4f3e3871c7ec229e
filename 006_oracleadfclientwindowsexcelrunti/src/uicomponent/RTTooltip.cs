using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent;

internal sealed class RTTooltip
{
    #region Internal Constructors

    /// <summary>
    /// Construct a RTTooltip based on the CellComponent's tooltip.
    /// </summary>
    /// <param name="compDef">Comp def that contains the tooltip.</param>
    /// <param name="defCache">The def cache corresponding that manages the section of the sheet behind the comp def.</param>
    /// <param name="owner">RTCellComponent that owns the RTToolip.</param>
    internal RTTooltip(StyledCellComponent compDef, CellComponentDefCache defCache, RTCellComponent owner)
    {
        m_defCache = defCache;
        if (compDef.Tooltip != null)
        {
            TooltipExpr = new(owner.RuntimeWorksheet, this, (StringExpression)compDef.Tooltip)
            {
                PropertyName = "Tooltip"
            };
            owner.RuntimeWorksheet.HasTooltips = true;
        }
    }
    #endregion

    #region Internal Methods

    /// <summary>
    /// Perform bind operations on the underlying Expression.
    /// </summary>
    internal void Bind()
    {
        if (TooltipExpr is not null)
        {
            TooltipExpr.Bind();
        }
    }

    /// <summary>
    /// This should be called after every data refresh to update the tooltip in the worksheet.
    /// </summary>
    internal void Render()
    {
        if (TooltipExpr is not null)
        {
            string text = TooltipExpr.Value;
            if (!string.IsNullOrWhiteSpace(text))
            {
                m_defCache.SheetOriginCell.AddOrReplaceComment(text.Trim(), TooltipStyle);
            }
            else
            {
                m_defCache.SheetOriginCell.ClearComments();
            }
        }
    }

    /// <summary>
    /// Clears the tooltips on the parents' own ExcelRange.
    /// </summary>
    internal void Clear()
    {
        if (m_defCache.SheetOriginCell is not null)
        {
            m_defCache.SheetOriginCell.ClearComments();
        }
        else
        {
            Logger.CommonLogger.LogVerbose("Component {0} with null origin encountered while clearing tooltip.", m_defCache.ComponentId);
        }
    }

    internal RTStringExpression TooltipExpr { get; private set; }

    /// <summary>
    /// The frame style applied to the tooltip comments
    /// </summary>
    internal static ExcelFrameStyle TooltipStyle
    {
        get
        {
            if (s_tooltipStyle == null)
            {
                s_tooltipStyle = new();
                s_tooltipStyle.BackgroundGradientColorOne = 0x00FFF9F9;
                s_tooltipStyle.BackgroundGradientColorTwo = 0x00F0DDCF;
                s_tooltipStyle.ShadowColor = 23;
                s_tooltipStyle.ShadowTransparency = 0.75f;
            }
            return s_tooltipStyle;
        }
    }
    #endregion

    #region Private Members

    private static ExcelFrameStyle s_tooltipStyle;
    private CellComponentDefCache m_defCache;
    #endregion
}
