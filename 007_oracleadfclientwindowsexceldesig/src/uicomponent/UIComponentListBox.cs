/*
 * Owner-draws each UI palette item as a square icon followed by its display name. Populate turns
 * on fixed owner drawing once, loads the items and then sizes every row from the tallest measured
 * name. DoDrawItem reuses that size for the icon, so image and text stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
  /// <summary>
  /// Custom ListBox for the SelectUIComponentDialog.
  /// Renders with icons.
  /// </summary>
  internal sealed class UIComponentListBox
    : System.Windows.Forms.ListBox
  {
    private const int MinItemHeight = 16;
    private const int ItemMargin = 1;

    private bool m_initialized;
    private int m_imageHeight = 16;
    private int m_imageWidth = 16;

    public UIComponentListBox()
    {
    }

    internal void Populate(List<UIComponentPaletteItem> items)
    {
      // Guarded by m_initialized, so repeated Populate calls attach the DrawItem handler only
      // once.
      this.Initialize();

      this.BeginUpdate();
      this.Items.Clear();
      if(items != null)
      {
        foreach(UIComponentPaletteItem item in items)
        {
          this.Items.Add(item);
        }
      }
      // Sets the item text the ListBox itself uses; the drawn text comes from DisplayName in
      // TryGetItemDisplayInformation.
      this.DisplayMember = @"DisplayName";
      InitializeItemHeight();
      this.EndUpdate();
    }

    private void HandleDrawItem(object sender, DrawItemEventArgs e)
    {
      SafeEventHandler.Invoke(() => this.DoDrawItem(e));
    }

    private void DoDrawItem(DrawItemEventArgs e)
    {
      e.DrawBackground();
      // For an index outside the items, such as -1, only the background and focus rectangle are
      // painted.
      if(e.Index == -1 || e.Index >= this.Items.Count)
      {
        e.DrawFocusRectangle();
        return;
      }

      String displayString;
      Image displayImage;
      if(!this.TryGetItemDisplayInformation(e.Index, out displayString, out displayImage))
        return;
      
      int x = e.Bounds.Left;
      int y = e.Bounds.Top;

      if(displayImage != null)
      {
        e.Graphics.DrawImage(displayImage, x + ItemMargin, y + ItemMargin, m_imageWidth, m_imageHeight);
      }
      // Text always starts after the icon slot, even when no image was found, e.g. 18 pixels in
      // with a 16-pixel icon.
      x += ItemMargin + ItemMargin + m_imageWidth;

      if(displayString != null)
      {
        Brush brush =
          ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
          ? SystemBrushes.HighlightText : SystemBrushes.WindowText;
        e.Graphics.DrawString(displayString, e.Font, brush, x, y + ItemMargin);
      }

      e.DrawFocusRectangle();
    }

    private void Initialize()
    {
      if(m_initialized)
        return;

      this.DrawMode = DrawMode.OwnerDrawFixed;
      this.DrawItem += new DrawItemEventHandler(HandleDrawItem);

      m_initialized = true;
    }

    private void InitializeItemHeight()
    {
      int maxItemHeight = MinItemHeight;
      
      for (int index = 0; index < this.Items.Count; index++)
      {
        String displayString;
        Image displayImage;
        if (this.TryGetItemDisplayInformation(index, out displayString, out displayImage))
        {
          maxItemHeight = Math.Max(maxItemHeight, TextRenderer.MeasureText(displayString, this.Font).Height);
        }
      }

      // Each row is the tallest name or 16 pixels, whichever is larger, plus one pixel above and
      // below. Names 13 high give rows of 18 with 16 by 16 icons, and names 20 high give rows of
      // 22 with 20 by 20 icons.
      this.ItemHeight = ItemMargin + ItemMargin + maxItemHeight;

      m_imageHeight = maxItemHeight;
      m_imageWidth = maxItemHeight;
    }

    private bool TryGetItemDisplayInformation(int index, out String displayString, out Image displayImage)
    {
      displayString = null;
      displayImage = null;

      if((index < 0) || (index >= this.Items.Count))
        return false;

      UIComponentPaletteItem item = this.Items[index] as UIComponentPaletteItem;
      if(item == null)
        return false;

      displayString = item.DisplayName;

      // ImageId is a key into the shared designer image list; an unknown key yields no image, and
      // the row shows text only.
      displayImage = DesignerImages.ImageList.Images[item.ImageId];

      return true;
    }
  }
}
