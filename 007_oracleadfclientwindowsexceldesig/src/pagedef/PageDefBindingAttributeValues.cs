/*
 * Holds an attributeValues binding as the list of names that CreateAttrNamesList reads from its
 * element. PageDefBindingList also builds one of these on its own element to supply its AttrNames.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
  internal sealed class PageDefBindingAttributeValues : PageDefBinding
  {
    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public PageDefBindingAttributeValues( PageDef pageDef, XmlNode bindingNode )
      : base( pageDef, bindingNode )
    {
    }
    #endregion


    #region Properties

    public List<string> Items
    {
      get { return m_items; }
    }

    /// <summary>
    /// Returns the first item in the list which we assume to contain only one value, or null if no items in list.
    /// </summary>
    public string Value
    {
      get
      {
        if ( Items.Count <= 0 )
        {
          return null;
        }
        // Example: Items holding only Ename gives Ename, and an empty list gives null.
        return Items[ 0 ];
      }
    }
    #endregion


    #region Overridden Methods

    /// <summary>
    /// Creates the binding specific object.
    /// </summary>
    /// <param name="bindingNode">XML node that contains the assistant definition.</param>
    /// <returns>True if Create was successful, false if not.</returns>
    protected override bool Create( XmlNode bindingNode )
    {
      // If base.Create fails, the names are not read and Create fails too.
      if ( !base.Create( bindingNode ) )
      {
        return false;
      }

      // Load required fields
      m_items = CreateAttrNamesList( bindingNode );

      // Success depends only on a list being built; an empty list still counts as success.
      return m_items != null;
    }
    #endregion

    private List<string> m_items;
  }
}
