using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// Defines parameters to configure the appearance of an Excel Frame.
    /// </summary>
    public sealed class ExcelFrameStyle
    {
        #region Constructors

        public ExcelFrameStyle()
        {
            TextFrameMarginSize = DefaultTextFrameMarginSize;
            TextFrameWrapWidth = DefaultTextFrameWrapWidth;

            MaximumFrameHeight = Screen.PrimaryScreen.Bounds.Height * 9 / 10;
            BoldText = false;
            WordWrap = true;
            BackgroundGradientColorOne = NoColorDefined;
            BackgroundGradientColorTwo = NoColorDefined;
            ShadowColor = NoColorDefined;
            ShadowTransparency = 0f;
        }

        #endregion

        #region Constants

        private const float DefaultTextFrameMarginSize = 4f;
        private const int DefaultTextFrameWrapWidth = 300;
        public const int NoColorDefined = -1;

        #endregion

        #region Properties

        /// <summary>
        /// The Margin size of the text textFrame
        /// </summary>
        public float TextFrameMarginSize
        {
            get;
            set;
        }

        /// <summary>
        /// The wrap width of the text.  This is the maximum width of the text area, before the text wraps to the next line.
        /// </summary>
        public int TextFrameWrapWidth
        {
            get;
            set;
        }

        /// <summary>
        /// Maximum height of the Excel Frame in pixels.
        /// </summary>
        public int MaximumFrameHeight
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates if the text should be rendered as bold.
        /// </summary>
        public bool BoldText
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates if the text should be wrapped when it is larger than the textframe width.
        /// </summary>
        public bool WordWrap
        {
            get;
            set;
        }

        /// <summary>
        /// The first BGR background gradient color.
        /// </summary>
        public int BackgroundGradientColorOne
        {
            get;
            set;
        }

        /// <summary>
        /// The second BGR background gradient color.
        /// </summary>
        public int BackgroundGradientColorTwo
        {
            get;
            set;
        }

        /// <summary>
        /// BGR shadow color.
        /// </summary>
        public int ShadowColor
        {
            get;
            set;
        }

        /// <summary>
        /// Shadow transparency. 
        /// </summary>
        public float ShadowTransparency
        {
            get;
            set;
        }

        #endregion
    }
}
