using System;
using System.Drawing;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Logger = oracle.adf.client.windows.common.logging.Logger;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>Represents an object that positions ExcelMC forms relative to an ExcelMC	Range object.</summary>
    internal sealed class RangeFormPositioner
    {
        #region constants

        private const int PointsPerInch = 72;              // The number of Points (1/72 inch) per inch

        #endregion constants

        #region fields

        // property cache fields
        private Excel.Pane m_activePane;
        private int m_activePaneIndex = -1;
        private Excel.Range m_activePaneVisibleRange;
        private Excel.Panes m_panes;
        private int m_panesCount = -1;
        private Excel.Pane m_pane1;
        private Excel.Range m_pane1VisibleRange;

        // effectively more property cache fields 
        private bool m_needToAdjustXForSplitWindows;
        private bool m_needToAdjustYForSplitWindows;

        #endregion fields

        #region constructors

        /// <summary>
        /// Initializes a new instance of the RangeFormPositioner class.
        /// </summary>
        /// <param name="range">The ExcelMC Range anchor for any forms to be positioned.</param>
        /// <param name="form">A template Windows Form that will be positioned. The template form should have its
        /// final Width and Height set before constructing this positioner, as well as the RightToLeftLayout 
        /// property if applicable.</param>
        internal RangeFormPositioner(ExcelRange range, Form form)
        {
            Range = range;
            FormWidth = form.Width;
            FormHeight = form.Height;
            IsRightToLeftLayout = form.RightToLeftLayout;

            ScreenBounds = Screen.FromPoint(Cursor.Position).WorkingArea;

            Window = ExcelApplication.Instance.InteropApplication.ActiveWindow;
            if (Window == null)
            {
                Zoom = 100;
            }
            else
            {
                Zoom = Convert.ToInt32(Window.Zoom);
            }

            InitializeDpi(form);
            LowerLeftPreferred = true;
        }

        #endregion constructors	

        #region methods

        /// <summary>
        /// Gets the best location for our Windows Form based on the user's last selected 
        /// cell and the location of the Form on the screen.
        /// </summary>
        /// <param name="lowerLeft">The starting position for choosing the best position for the Form. If true, 
        /// the position is on the top edge of the Form (between the left and right sides). If false, the
        /// position is on the bottom edge of the Form (between the left and right sides)</param>
        /// <returns>The starting upper left (x, y) location for the Form.</returns>
        internal Point GetBestLocation(bool lowerLeft)
        {
            LowerLeftPreferred = lowerLeft;

            if (Window == null ||
                Window.View != Excel.XlWindowView.xlNormalView)
            {
                return new Point(ScreenBounds.Left + (ScreenBounds.Width / 2) - (FormWidth / 2),
                                 ScreenBounds.Top + (ScreenBounds.Height / 2) - (FormHeight / 2));
            }

            CheckForNeedToAdjustForSplitWindows();

            var y = ComputeY();
            return new Point(IsTallForm ? ComputeTallFormX() : ComputeShortFormX(), y);
        }

        /// <summary>
        /// The Range that will be the anchor for the form being positioned.
        /// </summary>
        private ExcelRange Range
        {
            get;
            set;
        }

        /// <summary>
        /// The width of the Form to be positioned.
        /// </summary>
        private int FormWidth
        {
            get;
            set;
        }

        /// <summary>
        /// The height of the Form to be positioned.
        /// </summary>
        private int FormHeight
        {
            get;
            set;
        }

        /// <summary>
        /// An indication as to whether or not the Form is being displayed in a right-to-left layout.
        /// </summary>
        private bool IsRightToLeftLayout
        {
            get;
            set;
        }

        private Rectangle ScreenBounds
        {
            get;
            set;
        }

        /// <summary>
        ///  The ExcelMC Window object that the anchor Range belongs to, or null if not applicable.
        /// </summary>
        private Excel.Window Window
        {
            get;
            set;
        }


        private Excel.Pane ActivePane
        {
            get
            {
                if (m_activePane == null)
                {
                    m_activePane = Window.ActivePane;
                }
                return m_activePane;
            }
        }

        private int ActivePaneIndex
        {
            get
            {
                if (m_activePaneIndex == -1)
                {
                    m_activePaneIndex = ActivePane.Index;
                }
                return m_activePaneIndex;
            }
        }

        private Excel.Range ActivePaneVisibleRange
        {
            get
            {
                if (m_activePaneVisibleRange == null)
                {
                    m_activePaneVisibleRange = ActivePane.VisibleRange;
                }
                return m_activePaneVisibleRange;
            }
        }

        private Excel.Panes Panes
        {
            get
            {
                if (m_panes == null)
                {
                    m_panes = Window.Panes;
                }
                return m_panes;
            }
        }

        private int PanesCount
        {
            get
            {
                if (m_panesCount == -1)
                {
                    m_panesCount = Panes.Count;
                }
                return m_panesCount;
            }
        }

        private Excel.Pane Pane1
        {
            get
            {
                if (m_pane1 == null)
                {
                    m_pane1 = Panes[1];
                }
                return m_pane1;
            }
        }

        private Excel.Range Pane1VisibleRange
        {
            get
            {
                if (m_pane1VisibleRange == null)
                {
                    m_pane1VisibleRange = Pane1.VisibleRange;
                }
                return m_pane1VisibleRange;
            }
        }
        
        private float DpiX
        {
            get;
            set;
        }

        private float DpiY
        {
            get;
            set;
        }

        private int Zoom
        {
            get;
            set;
        }

        private bool IsTallForm
        {
            get;
            set;
        }

        private bool LowerLeftPreferred
        {
            get;
            set;
        }

        /// <summary>
        /// Computes the Form's Y value.
        /// </summary>
        /// <returns>The Form's Y value.</returns>
        private int ComputeY()
        {
            IsTallForm = false;
            int y = LowerLeftPreferred ? GetRangeBottomY() : GetRangeTopY();
            int bottomOfScreen = ScreenBounds.Bottom;
            if (y + FormHeight > bottomOfScreen)
            {
                int tempY = LowerLeftPreferred ? GetRangeTopY() : GetRangeBottomY();
                y = tempY - FormHeight;
                int topOfScreen = ScreenBounds.Top;
                if (y < topOfScreen)
                {
                    IsTallForm = true;
                    y = tempY - FormHeight / 2;
                    if (y < topOfScreen)
                    {
                        y = topOfScreen;
                    }
                    else if (y + FormHeight > bottomOfScreen)
                    {
                        y = bottomOfScreen - FormHeight;
                    }
                }
            }
            return y;
        }
        
        /// <summary>
        /// Computes the Form's X value when the form is not a tall form.
        /// </summary>
        /// <returns>The Form's X value when the form is not a tall form.</returns>
        private int ComputeShortFormX()
        {
            int x;
            if (IsRightToLeftLayout)
            {
                var rightOfRange = LowerLeftPreferred ? GetRangeRightX() : GetRangeLeftX();
                x = rightOfRange - FormWidth;
                var leftScreenBound = ScreenBounds.Left;
                if (x < leftScreenBound)
                {
                    x = rightOfRange - FormWidth / 2;
                    int rightScreenBound = ScreenBounds.Right;
                    if (x < leftScreenBound || x + FormWidth > rightScreenBound)
                    {
                        x = GetRangeLeftX();
                        if (x + FormWidth > rightScreenBound)
                        {
                            x = rightScreenBound - FormWidth;
                        }
                    }
                }
            }
            else
            {
                var leftOfRange = LowerLeftPreferred ? GetRangeLeftX() : GetRangeRightX();
                x = leftOfRange;
                var rightScreenBound = ScreenBounds.Right;
                if (x + FormWidth > rightScreenBound)
                {
                    x = leftOfRange - FormWidth / 2;
                    var leftScreenBound = ScreenBounds.Left;
                    if (x < leftScreenBound || x + FormWidth > rightScreenBound)
                    {
                        x = GetRangeRightX() - FormWidth;
                        if (x < leftScreenBound)
                        {
                            // whoa -- we don't have enough room to the right or left of the band!
                            // gonna have to push him where we can...
                            x = leftScreenBound;
                        }
                    }
                }
            }
            return x;
        }

        /// <summary>
        /// Computes the Form's X value when the form is a tall form.
        /// </summary>
        /// <returns>The Form's X value when the form is a tall form.</returns>
        private int ComputeTallFormX()
        {
            int x;
            if (IsRightToLeftLayout)
            {
                x = GetRangeLeftX() - FormWidth;
                var leftScreenBound = ScreenBounds.Left;
                if (x < leftScreenBound)
                {
                    x = GetRangeRightX();
                    var rightScreenBound = ScreenBounds.Right;
                    if (x + FormWidth > rightScreenBound)
                    {
                        // whoa -- we don't have enough room to the right or left of the band!
                        // gonna have to push him where we can...
                        x = leftScreenBound;
                    }
                }
            }
            else
            {
                x = GetRangeRightX();
                var rightScreenBound = ScreenBounds.Right;
                if (x + FormWidth > rightScreenBound)
                {
                    x = GetRangeLeftX() - FormWidth;
                    if (x < ScreenBounds.Left)
                    {
                        // whoa -- we don't have enough room to the right or left of the band!
                        // gonna have to push him where we can...
                        x = rightScreenBound - FormWidth;
                    }
                }
            }
            return x;
        }
                
        /// <summary>
        /// Returns the number of screen pixels represented by the specified (X) coordinate content
        /// size in points relative to the Range object's Window.
        /// </summary>
        /// <param name="relativePointsX">The (X) measurement in points.</param>
        /// <returns>
        /// The number of screen pixels required to display relativePointsX in the 
        /// Range object's Window.
        /// </returns>
        private int GetScreenPixelsX(float relativePointsX)
        {
            int relativePointIntegerX = Convert.ToInt32(Math.Round(relativePointsX * Zoom / 100f * DpiX / PointsPerInch));
            if (!ExcelApplication.Instance.InteropApplication.ScreenUpdating)
            {
                Logger.CommonLogger.LogVerbose("ScreenUpdating is off, RangeFormPositioner.GetScreenPixelsX returns 0.");
            }
            return Window.PointsToScreenPixelsX(relativePointIntegerX);
        }

        /// <summary>
        /// Returns the number of screen pixels represented by the specified (Y) coordinate content
        /// size in points relative to the Range object's Window.
        /// </summary>
        /// <param name="relativePointsY">The (Y) measurement in points.</param>
        /// <returns>
        /// The number of screen pixels required to display relativePointsY in the 
        /// Range object's Window.
        /// </returns>
        private int GetScreenPixelsY(float relativePointsY)
        {
            int relativePointIntegerY = Convert.ToInt32(Math.Round(relativePointsY * Zoom / 100f * DpiY / PointsPerInch));
            if (!ExcelApplication.Instance.InteropApplication.ScreenUpdating)
            {
                Logger.CommonLogger.LogVerbose("ScreenUpdating is off, RangeFormPositioner.GetScreenPixelsY returns 0.");
            }
            return Window.PointsToScreenPixelsY(relativePointIntegerY);
        }

        /// <summary>
        /// Gets the (X) pixel location of the upper right corner where the left edge of the range is.
        /// Accounts for any possible split windows.
        /// </summary>
        /// <returns>The (X) pixel location of the upper right corner where the left edge of the range is.</returns>
        private int GetRangeLeftX()
        {
            return AdjustXForSplitWindows(GetScreenPixelsX(this.Range.Left));
        }

        /// <summary>
        /// Gets the (X) pixel location of the upper right corner where the right edge of the range is.
        /// Accounts for any possible split windows.
        /// </summary>
        /// <returns>The (X) pixel location of the upper right corner where the right edge of the range is.</returns>
        private int GetRangeRightX()
        {
            return AdjustXForSplitWindows(GetScreenPixelsX(this.Range.Right));
        }

        /// <summary>
        /// Gets the (Y) pixel location of the upper right corner where the top edge of the range is.
        /// Accounts for any possible split windows.
        /// </summary>
        /// <returns>The (Y) pixel location of the upper right corner where the top edge of the range is.</returns>
        private int GetRangeTopY()
        {
            return AdjustYForSplitWindows(GetScreenPixelsY(this.Range.Top));
        }

        /// <summary>
        /// Gets the (Y) pixel location of the upper right corner where the bottom edge of the range is.
        /// Accounts for any possible split windows.
        /// </summary>
        /// <returns>The (Y) pixel location of the upper right corner where the bottom edge of the range is.</returns>
        private int GetRangeBottomY()
        {
            return AdjustYForSplitWindows(GetScreenPixelsY(this.Range.Bottom));
        }

        /// <summary>
        /// Initializes the DPI resolution in the X and Y directions.
        /// </summary>
        /// <param name="form">A Form. This is needed when checking the DPI horizontal and vertical resolution.</param>
        private void InitializeDpi(Form form)
        {
            using (var graphics = form.CreateGraphics())
            {
                DpiX = graphics.DpiX;
                DpiY = graphics.DpiY;
            }
        }

        /// <summary>
        /// Gets the height of any column headings displayed ABOVE the top edge of the Range.
        /// </summary>
        private int ColumnHeadingHeight
        {
            get
            {
                return Window.DisplayHeadings ? Convert.ToInt32(Math.Round(20.0 * Zoom/100.0)) : 0;
            }
        }

        /// <summary>
        /// Gets the width of any row headings displayed to the LEFT of the left edge of the Range.
        /// </summary>
        private int RowHeadingWidth
        {
            get
            {
                return Window.DisplayHeadings ? Convert.ToInt32(Math.Round(26.0 * Zoom/100.0)) : 0;
            }
        }

        /// <summary>
        /// Initializes the needs x split and needs y split (privates) based on whether or
        /// not we are working with a split window and which pane is currently active. If
        /// the window is not split, they are left false.
        /// </summary>
        private void CheckForNeedToAdjustForSplitWindows()
        {
            if (Window.Split)
            {
                if (Window.FreezePanes)
                {
                    CheckForNeedToAdjustForFrozenPanes();
                }
                else
                {
                    CheckForNeedToAdjustForNonFrozenPanes();
                }
            }
        }

        private void CheckForNeedToAdjustForFrozenPanes()
        {
            if (PanesCount == 4)
            {
                var pane4VisibleRange = Panes[4].VisibleRange;
                if (Range.Bottom > pane4VisibleRange.Top)
                {
                    m_needToAdjustYForSplitWindows = true;
                }
                if (Range.Left >= pane4VisibleRange.Left)
                {
                    m_needToAdjustXForSplitWindows = true;
                }
            }

            else if (PanesCount == 2)
            {
                var pane2VisibleRange = Panes[2].VisibleRange;
                if (ActivePaneVisibleRange.Left == Pane1VisibleRange.Left && Range.Bottom > pane2VisibleRange.Top)
                {
                    m_needToAdjustYForSplitWindows = true;
                }
                if (ActivePaneVisibleRange.Top == Pane1VisibleRange.Top && Range.Left >= pane2VisibleRange.Left)
                {
                    m_needToAdjustXForSplitWindows = true;
                }
            }
        }

        private void CheckForNeedToAdjustForNonFrozenPanes()
        {
            if (PanesCount == 4)
            {
                this.m_needToAdjustYForSplitWindows = ActivePaneIndex == 3 || ActivePaneIndex == 4;
                this.m_needToAdjustXForSplitWindows = ActivePaneIndex == 2 || ActivePaneIndex == 4;
            }
            else if (PanesCount == 2)
            {
                if (ActivePaneIndex == 2)
                {
                    var pane1VisibleRange = Pane1VisibleRange;
                    if (ActivePaneVisibleRange.Left == pane1VisibleRange.Left)
                    {
                        this.m_needToAdjustYForSplitWindows = true;
                    }
                    if (ActivePaneVisibleRange.Top == pane1VisibleRange.Top)
                    {
                        this.m_needToAdjustXForSplitWindows = true;
                    }
                }
            }
        }

        /// <summary>
        /// If we are in a split window and the range is not in the first pane,
        /// we may need to adjust the (Y) screen ordinate.
        /// </summary>
        /// <param name="y">The y value to adjust.</param>
        /// <returns>The adjusted y screen value (if needed).</returns>
        private int AdjustYForSplitWindows(int y)
        {
            if (m_needToAdjustYForSplitWindows)
            {
                return y +
                       (ActivePane.PointsToScreenPixelsY(ActivePaneVisibleRange.Top) -
                        Pane1.PointsToScreenPixelsY(Pane1VisibleRange.Top)) + ColumnHeadingHeight;
            }
            return y;
        }

        /// <summary>
        /// If we are in a split window and the range is not in the first pane,
        /// we may need to adjust the (X) screen ordinate.
        /// </summary>
        /// <param name="x">The x value to adjust.</param>
        /// <returns>The adjusted x screen value (if needed).</returns>
        private int AdjustXForSplitWindows(int x)
        {
            if (m_needToAdjustXForSplitWindows)
            {
                return x +
                       (ActivePane.PointsToScreenPixelsX(ActivePaneVisibleRange.Left) - Pane1.PointsToScreenPixelsX(Pane1VisibleRange.Left)) +
                       RowHeadingWidth;
            }
            return x;
        }

        #endregion methods
    }
}
