using System;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
  /// <summary>
  /// Represents the definition of a UI component palette item contributed via the UI component registry file.
  /// </summary>
  internal sealed class UIComponentPaletteItem
  {
    /// <summary>
    /// Property name for the item display name.
    /// </summary>
    internal const String DisplayNamePropertyName = "DisplayName";

    #region Constructor(s)

    /// <summary>
    /// Constructs a new UI component palette item.
    /// </summary>
    internal UIComponentPaletteItem(String paletteItemId, String text, String imageId)
    {
      if (paletteItemId == null)
      {
        throw new ArgumentNullException("paletteItemId");
      }

      if (text == null)
      {
        throw new ArgumentNullException("text");
      }

      if (imageId == null)
      {
        throw new ArgumentNullException("imageId");
      }

      this.Id = paletteItemId;
      this.DisplayName = text;
      this.ImageId = imageId;
    }

    #endregion Constructor(s)

    #region Properties

    /// <summary>
    /// Returns the ID of the image to use for the item. This should either be an image range address or
    /// a managed resource ID.
    /// </summary>
    /// <value>
    /// The image ID.
    /// </value>
    internal String ImageId
    {
      get;
      private set;
    }

    /// <summary>
    /// Returns the ID of the palette item.
    /// </summary>
    /// <value>
    /// The palette item ID.
    /// </value>
    internal String Id
    {
      get;
      private set;
    }

    /// <summary>
    /// Returns the display name of the item.
    /// </summary>
    /// <value>
    /// The display name of the item.
    /// </value>
    public String DisplayName
    {
      get;
      private set;
    }

    #endregion Properties

    #region Object Overrides

    /// <summary>
    /// Prints out the specifics of a given palette item.
    /// </summary>
    /// <returns>
    /// String representation.
    /// </returns>
    public override String ToString()
    {
      return String.Format("Id: {0}, DisplayName: {1}", this.Id, this.DisplayName);
    }

    #endregion Object Overrides
  }
}
