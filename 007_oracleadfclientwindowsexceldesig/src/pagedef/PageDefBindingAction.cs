/*
 * Holds an action or methodAction binding as the list of names that CreateAttrNamesList reads from
 * the binding element, with Value as a shortcut to the first name.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
  internal sealed class PageDefBindingAction : PageDefBinding
  {
    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public PageDefBindingAction( PageDef pageDef, XmlNode bindingNode )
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
        if ( Items == null || Items.Count <= 0 )
        {
          return null;
        }
        // Example: with Items holding X and Y, Value is X.
        return Items[ 0 ];
      }
    }
    #endregion


    #region Overridden Methods

    /// <summary>
    /// Loads required fields.
    /// </summary>
    /// <param name="bindingNode">XML node that contains the assistant definition.</param>
    /// <returns>True if Create was successful, false if not.</returns>
    protected override bool Create( XmlNode bindingNode )
    {
      // base.Create must succeed first; when it fails, the names are not read.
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
