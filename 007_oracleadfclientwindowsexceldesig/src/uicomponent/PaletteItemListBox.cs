/*
 * An owner-drawn list box that shows the components a user can place on a sheet, each drawn as a
 * small icon followed by its caption. Populate filters a supplied item list through optional
 * include and exclude name lists and fills the box. Its first call also switches the control to
 * fixed owner drawing and hooks the draw handler, while every call recomputes icon size and row
 * height from the image list passed in. Drawing looks up each item's icon by ImageId in that
 * stored list. UIComponentList builds the shared catalogue of palette items once from a fixed
 * descriptor table, and each descriptor seeds one read-only palette item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// A listbox containing a list of UI components.
    /// </summary>
    internal sealed class UIComponentListBox : ListBox
    {
        /// <summary>
        /// Icons larger than these limits do not raise the computed icon size, but they are still
        /// drawn, scaled down to the computed size.
        /// </summary>
        private const int MaxImageHeight = 16; // Maximum default supported image height
        private const int MaxImageWidth = 16; // Maximum default supported image width
        private const int ImageMarginXLeft = 1; // Horizontal left margin for image
        private const int ImageMarginXRight = 1; // Horizontal right margin for image
        private const int ImageMarginYTop = 1; // Vertical top margin for image
        private const int ImageMarginYBottom = 1; // Vertical bottom margin for image
        private const int TextMarginYTop = 1; // Vertical top margin for text

        /// <summary>
        /// Set once Initialize has switched to owner drawing and subscribed DrawItem, so that
        /// repeated Populate calls do not add the handler a second time.
        /// </summary>
        private bool m_initialized; // Flag that indicates whether listbox is initialized
        private ImageList m_imageList; // List of component images
        /// <summary>
        /// Recomputed by every InitializeImages call, so these defaults hold only until the first
        /// Populate.
        /// </summary>
        private int m_imageHeight = MaxImageHeight; // Image height
        private int m_imageWidth = MaxImageWidth; // Image width
        
        /// <summary>
        /// Creates new UIComponentListBox object.
        /// </summary>
        public UIComponentListBox()
        {
        }

        /// <summary>
        /// Populates section with UI component items.
        /// Clears previously populated items.
        /// Items are displayed in order specified in parameter.
        /// Filtering lists (include and exclude) allow for item-level filtering.
        /// </summary>
        /// <param name="items">List of UI item descriptors</param>
        /// <param name="imageList">List of picture components</param>
        /// <param name="includes">Item whitelist (optional)</param>
        /// <param name="excludes">Item blacklist (optional)</param>
        internal void Populate(List<UIComponentPaletteItem> items, ImageList imageList,
            string[] includes, string[] excludes)
        {
            // Initialize listbox (check prerequisites, add events, etc.)
            Initialize(imageList);

            // Broaden include & exclude arrays in support of sublist search
            List<string> includeList = includes != null ? new List<string>(includes) : null;
            List<string> excludeList = excludes != null ? new List<string>(excludes) : null;

            // BeginUpdate and EndUpdate suppress repainting while the items are cleared and
            // re-added, avoiding a redraw per item.
            BeginUpdate();

            // Clear previously added items
            Items.Clear();

            if (items != null)
            {
                foreach (UIComponentPaletteItem item in items)
                {
                    // Items without a name are skipped because both filters match on Name.
                    if (item != null && item.Name != null)
                    {
                        // An item is added only if it is on the include list (when one is given)
                        // and not on the exclude list (when one is given), so exclusion wins. For
                        // example, includes {Table, Button} with excludes {Button} leave only
                        // Table. An empty include array admits nothing, while a null one admits
                        // everything. Matching is exact and case-sensitive.
                        bool shouldAdd = true;

                        // Is this item on the include list?
                        if (includeList != null && !includeList.Contains(item.Name))
                        {
                            shouldAdd = false;
                        }

                        // Is this item on the exclude list?
                        if (excludeList != null && excludeList.Contains(item.Name))
                        {
                            shouldAdd = false;
                        }

                        // Add this item only if it gets through both lists
                        if (shouldAdd)
                        {
                            Items.Add(item);
                        }
                    }
                }
            }

            DisplayMember = "Text";

            EndUpdate();
        }

        private void HandleDrawItem(object sender, DrawItemEventArgs e)
        {
            SafeEventHandler.Invoke(() => DoDrawItem(e));
        }

        private void DoDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();

            // Index -1 arrives when the list is empty but has focus; in that case, and for any
            // out-of-range index, only the focus rectangle is drawn.
            if (e.Index == -1 || e.Index >= Items.Count)
            {
                e.DrawFocusRectangle();
                return;
            }

            var item = Items[e.Index] as UIComponentPaletteItem;
            if (item == null)
            {
                return;
            }

            String text = item.Text;
            // The icon is looked up by the item's ImageId key in the image list stored by the last
            // Populate; when the key is not found the lookup yields null and no icon is drawn.
            Image image = m_imageList != null && m_imageList.Images != null
                              ? m_imageList.Images[item.ImageId]
                              : null;

            // Calculate left and top item position
            int left = e.Bounds.Left;
            int top = e.Bounds.Top;

            // Draw the image when it is supplied by the caller
            if (image != null)
            {
                // The icon is scaled into the computed width and height and offset by the margins;
                // for example, 16x16 icons in bounds starting at (0,20) fill (1,21) to (17,37).
                e.Graphics.DrawImage(image, left + ImageMarginXLeft, top + ImageMarginYTop, m_imageWidth, m_imageHeight);
            }

            // Adjust item position for text according to image
            left += ImageMarginXLeft + m_imageWidth + ImageMarginXRight;

            // Draw the text when it is supplied by the caller
            if (text != null)
            {
                // Determine item font color
                Brush itemBrush = (e.State & DrawItemState.Selected) == DrawItemState.Selected
                                      ? SystemBrushes.HighlightText
                                      : SystemBrushes.WindowText;

                // Text x is left+1+16+1, that is left+18, for 16-wide icons. This space is
                // reserved even when an item has no icon, so captions stay aligned. Selected rows
                // use the highlight text colour to contrast with the highlighted background
                // painted by DrawBackground.
                e.Graphics.DrawString(text, e.Font, itemBrush, left, top + TextMarginYTop);
            }

            // The focus rectangle is drawn last so that it sits on top of the icon and text.
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Images are refreshed on every call, but the draw mode and handler are set only once.
        /// Without the flag, each Populate would subscribe the handler again and paint every row
        /// repeatedly.
        /// </summary>
        private void 
            Initialize(ImageList imageList)
        {
            // Initialize images
            InitializeImages(imageList);

            // If we've been initialized already, we're done
            if (m_initialized)
            {
                return;
            }

            // OwnerDrawFixed makes every row ItemHeight pixels tall and hands painting to the
            // DrawItem handler.
            DrawMode = DrawMode.OwnerDrawFixed;
            DrawItem += HandleDrawItem;
            
            // Mark the control as initialized
            m_initialized = true;
        }

        /// <summary>
        /// Width and height are computed independently, each as the largest image dimension not
        /// exceeding 16, and the row height is then that height plus the top and bottom margins.
        /// For example, images of 12x12 and 24x24 give a 12x12 icon and a row height of 14. If
        /// every image is larger than 16, or there are none, both dimensions fall back to 16 and
        /// rows are 18 pixels high.
        /// </summary>
        private void InitializeImages(ImageList imageList)
        {
            // Store the image list
            m_imageList = imageList;

            // Find the largest image dimensions within the supported maximums
            m_imageWidth = 0;
            m_imageHeight = 0;
            if (imageList != null && imageList.Images != null)
            {
                foreach (Image image in imageList.Images)
                {
                    if (image != null)
                    {
                        // Do not allow any image to justify larger image width than MaxImageWidth
                        if (image.Width > m_imageWidth && image.Width <= MaxImageWidth)
                        {
                            m_imageWidth = image.Width;
                        }

                        // Do not allow any image to justify larger image height than MaxImageHeight
                        if (image.Height > m_imageHeight && image.Height <= MaxImageHeight)
                        {
                            m_imageHeight = image.Height;
                        }
                    }
                }
            }
            
            // Dis-allow zero dimensions
            m_imageWidth = m_imageWidth == 0 ? MaxImageWidth : m_imageWidth;
            m_imageHeight = m_imageHeight == 0 ? MaxImageHeight : m_imageHeight;
            
            // Calculate the new palette item height - make sure there's enough room for the image
            int newItemHeight = ImageMarginYTop + m_imageHeight + ImageMarginYBottom;
            ItemHeight = newItemHeight;
        }
    }

    /// <summary>
    /// Static collection of UI component items.
    /// </summary>
    internal sealed class UIComponentList
    {
        /// <summary>
        /// Each descriptor pairs a unique component name, its caption and the image key used to
        /// find its icon.
        /// </summary>
        internal static readonly UIComponentItemDescriptor DescriptorButton = new UIComponentItemDescriptor("Button",
            "ADF Button", "goButton.png");

        /// <summary>
        /// The ribbon command descriptor is not in AllDescriptors, so it never appears in AllItems
        /// or in FindPaletteItem results.
        /// </summary>
        internal static readonly UIComponentItemDescriptor DescriptorRibbonCommand = 
            new UIComponentItemDescriptor("WorksheetRibbonCommand",
            "ADF Ribbon Command", "ComponentImageAdfRibbonCommand");

        internal static readonly UIComponentItemDescriptor DescriptorCellInputText = new UIComponentItemDescriptor(
            "CellInputText", "ADF Input Text", "inputText.png");

        internal static readonly UIComponentItemDescriptor DescriptorLabel = new UIComponentItemDescriptor("CellLabel",
            "ADF Label", "outputLabel.png");

        internal static readonly UIComponentItemDescriptor DescriptorListOfValues = new UIComponentItemDescriptor(
            "CellListOfValues", "ADF List of Values", "selectOneChoice.png");

        internal static readonly UIComponentItemDescriptor DescriptorCellOutputText = new UIComponentItemDescriptor(
            "CellOutputText", "ADF Output Text", "text.png");

        internal static readonly UIComponentItemDescriptor DescriptorTable = new UIComponentItemDescriptor("Table",
            "ADF Table", "table.png");

        internal static readonly UIComponentItemDescriptor DescriptorReadOnlyTreeTable
            = new UIComponentItemDescriptor("ReadOnlyTreeTable", "ADF Read-only Table", "table.png");

        /// <summary>
        /// The order of this array is the order of AllItems, and Populate keeps that order on
        /// screen.
        /// </summary>
        private static readonly UIComponentItemDescriptor[] AllDescriptors =
            new[]
                {
                    DescriptorCellInputText,
                    DescriptorCellOutputText, 
                    DescriptorLabel,
                    DescriptorListOfValues,
                    DescriptorButton,
                    DescriptorTable,
                    DescriptorReadOnlyTreeTable
                };

        private static readonly object s_allItemsLock = new object();
        /// <summary>
        /// Volatile, together with the lock in AllItems, gives double-checked lazy creation: the
        /// list is built once, on first access, even with concurrent callers.
        /// </summary>
        private static volatile List<UIComponentPaletteItem> s_allItems;

        internal UIComponentList()
        {
        }

        /// <summary>
        /// Create a list of UIComponentItems from UIComponentItemDescriptors.
        /// </summary>
        /// <param name="descriptors">Array of descriptors.</param>
        /// <returns>A list of UIComponentItems.</returns>
        internal static List<UIComponentPaletteItem> CreatePaletteList(UIComponentItemDescriptor[] descriptors)
        {
            // Each descriptor is wrapped in a new palette item, preserving array order.
            var paletteList = new List<UIComponentPaletteItem>();
            foreach (UIComponentItemDescriptor descriptor in descriptors)
            {
                paletteList.Add(new UIComponentPaletteItem(descriptor));
            }
            return paletteList;
        }

        /// <summary>
        /// Returns the palette list's of all items.
        /// </summary>
        internal static List<UIComponentPaletteItem> AllItems
        {
            get
            {
                // The outer null check avoids taking the lock after initialisation. The inner
                // check, inside the lock, stops two threads that both saw null from building the
                // list twice.
                if (s_allItems == null)
                {
                    lock (s_allItemsLock)
                    {
                        if (s_allItems == null)
                        {
                            s_allItems = CreatePaletteList(AllDescriptors);
                        }
                    }
                }
                // Every caller receives the same list instance.
                return s_allItems;
            }
        }

        /// <summary>
        /// Find a palette item by name.
        /// </summary>
        /// <param name="name">Item's name</param>
        internal static UIComponentPaletteItem FindPaletteItem(String name)
        {
            foreach (UIComponentPaletteItem item in AllItems)
            {
                // Both sides are lowercased, so "table" finds the Table item; null is returned
                // when nothing matches.
                if (item != null && item.Name.ToLower().Equals(name.ToLower()))
                {
                    return item;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Component item, used to "seed" items component item.
    /// </summary>
    internal sealed class UIComponentItemDescriptor
    {
        private String m_name;
        private String m_text;

        private String m_imageId;

        /// <summary>
        /// Values are set only here and exposed read-only.
        /// </summary>
        internal UIComponentItemDescriptor(String name, String text, String imageId)
        {
            m_name = name;
            m_text = text;

            m_imageId = imageId;
        }

        internal String Name
        {
            get { return m_name; }
        }

        internal String Text
        {
            get { return m_text; }
        }

        internal String ImageId
        {
            get { return m_imageId; }
        }
    }

    /// <summary>
    /// A UI Component item that is contained within the UIComponentPaletteSection.
    /// </summary>
    internal sealed class UIComponentPaletteItem
    {
        /// <summary>
        /// The item copies the descriptor's three values and keeps no reference to the descriptor
        /// itself.
        /// </summary>
        internal UIComponentPaletteItem(UIComponentItemDescriptor descriptor)
        {
            Name = descriptor.Name;
            Text = descriptor.Text;

            ImageId = descriptor.ImageId;
        }

        internal String ImageId { get; private set; }

        // UI component name - unique reference within UIComponentList 
        internal String Name { get; private set; }

        // Standard palette item string
        internal String Text { get; private set; }

       
        public override String ToString()
        {
            // Shows name and caption together, for example "Name: Table, Text: " followed by the
            // table caption.
            return String.Format("Name: {0}, Text: {1}", Name, Text);
        }
    }
}
