/*
 * Holds a table binding as the list of column names that CreateAttrNamesList reads from its
 * element.
 */
using System.Collections.Generic;
using System.Xml;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
  internal sealed class PageDefBindingTable : PageDefBinding
  {
    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public PageDefBindingTable( PageDef pageDef, XmlNode bindingNode )
      : base( pageDef, bindingNode )
    {
    }
    #endregion

    #region Properties

    public List<string> Columns
    {
      get { return m_columns; }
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

      // Load required fields
      m_columns = CreateAttrNamesList( bindingNode );
      // A missing name list becomes an empty one, so Columns is never null after a successful
      // Create, and Create succeeds whenever base.Create does.
      if ( m_columns == null )
      {
        m_columns = new List<string>();
      }

      return true;
    }
    #endregion

    private List<string> m_columns;
  }
}
