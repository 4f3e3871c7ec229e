/*
 * An owner-drawn list box of the bindings of one page definition, each drawn as the icon of its
 * binding type followed by "id (type)". Populate takes the type-to-image table that DesignerImages
 * builds (keys are lowercased binding types) and an optional list of lowercased binding types to
 * keep; with no list every binding is shown. The items are the PageDefBinding objects themselves,
 * so SelectedItem is the chosen binding.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.designtime.pagedef;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// A listbox containing the bindings of a page definition.
    /// </summary>
    internal sealed class BindingListBox : ListBox
    {
        private const int ImageSize = 16;
        private const int ImageMargin = 1;

        private bool m_initialized;
        private Hashtable m_imagesMap;

        public BindingListBox()
        {
        }

        /// <summary>
        /// Replaces the items with the bindings of pageDef, in file order, keeping only those whose
        /// lowercased type is in includes when includes is given.
        /// </summary>
        internal void Populate(PageDef pageDef, Hashtable imagesMap, List<string> includes)
        {
            if (!m_initialized)
            {
                DrawMode = DrawMode.OwnerDrawFixed;
                ItemHeight = ImageMargin + ImageSize + ImageMargin;
                DrawItem += HandleDrawItem;
                m_initialized = true;
            }
            m_imagesMap = imagesMap;

            BeginUpdate();
            Items.Clear();
            if (pageDef != null && pageDef.Bindings != null)
            {
                foreach (PageDefBinding binding in pageDef.Bindings)
                {
                    if (binding == null || binding.Type == null)
                    {
                        continue;
                    }
                    if (includes == null || includes.Contains(binding.Type.ToLower()))
                    {
                        Items.Add(binding);
                    }
                }
            }
            EndUpdate();
        }

        private void HandleDrawItem(object sender, DrawItemEventArgs e)
        {
            SafeEventHandler.Invoke(() => DoDrawItem(e));
        }

        private void DoDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0 || e.Index >= Items.Count)
            {
                e.DrawFocusRectangle();
                return;
            }

            PageDefBinding binding = Items[e.Index] as PageDefBinding;
            if (binding != null)
            {
                Image image = (m_imagesMap != null && binding.Type != null)
                                  ? m_imagesMap[binding.Type.ToLower()] as Image
                                  : null;
                int left = e.Bounds.Left + ImageMargin;
                if (image != null)
                {
                    e.Graphics.DrawImage(image, left, e.Bounds.Top + ImageMargin, ImageSize, ImageSize);
                }
                left += ImageSize + ImageMargin;

                Brush brush = (e.State & DrawItemState.Selected) == DrawItemState.Selected
                                  ? SystemBrushes.HighlightText
                                  : SystemBrushes.WindowText;
                e.Graphics.DrawString(binding.ToString(), e.Font, brush, left, e.Bounds.Top + ImageMargin);
            }
            e.DrawFocusRectangle();
        }
    }
}
