/*
 * Holds a list or navigationList binding. The attribute names come from an attributeValues binding
 * built on the same element, and the list values come from the element's first valueList child.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
  internal sealed class PageDefBindingList : PageDefBinding
  {
    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public PageDefBindingList( PageDef pageDef, XmlNode bindingNode )
      : base( pageDef, bindingNode )
    {
    }
    #endregion

    #region Properties

    public List<string> List
    {
      get { return m_list; }
    }

    public string[] AttrNames
    {
      get
      {
        // Null when the attribute binding was not built or has no name list; otherwise each call
        // returns a new array.
        if ( m_avBinding == null || m_avBinding.Items == null )
        {
          return null;
        }
        // Convert the list into an attribute array
        return m_avBinding.Items.ToArray();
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
      if ( !base.Create( bindingNode ) )
      {
        return false;
      }

      // Load the attribute values binding
      m_avBinding = new PageDefBindingAttributeValues( this.PageDef, bindingNode );

      // Find the chid that has the list itself.
      if ( bindingNode.ChildNodes == null )
      {
        return false;
      }
      foreach ( XmlNode node in bindingNode.ChildNodes )
      {
        // Matched ignoring case; only the first valueList is read, and any later ones are ignored.
        if ( node == null || !( node.LocalName.ToLower().Equals( "valuelist" ) ) )
        {
          continue;
        }
        // Load List from child node
        m_list = CreateItemsList( node );
        break;
      }

      // Create fails when there is no valueList child or CreateItemsList returns null.
      return m_list != null;
    }
    #endregion

    private List<string> m_list;
    private PageDefBindingAttributeValues m_avBinding;
  }
}
