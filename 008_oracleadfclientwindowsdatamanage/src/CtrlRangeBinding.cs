/*
 * Exposes a table binding as a range of rows with one current row. Properties and methods forward
 * to the Internal members inherited from ControlBinding, and attribute reads and writes go through
 * the current RangeRow. CtrlHierBinding overrides each of these members to route it to its root
 * tree node instead, so a change here usually needs a matching change there.
 */
#region Imports

using System;
using System.Linq;

#endregion

namespace oracle.adf.client.windows.datamanager
{
  public class CtrlRangeBinding : ControlBinding, IRowContainer, IRowLimit
  {
    #region Constructors

    internal CtrlRangeBinding( RegionBindings parent, string id, bool isRowContainer )
      : base( parent, id, isRowContainer, true )
    {
    }

    #endregion

    #region Properties

    public virtual int CurrentRow
    {
      get { return InternalCurrentRowIndex; }
    }

    /// <summary>
    /// Gets the key of the current row for this range
    /// </summary>
    public virtual string CurrentRowKey
    {
      get { return InternalCurrentRowKey; }
    }

    public virtual Boolean ReturnRowsWhenLimitExceeded
    {
      get { return InternalReturnRowsWhenLimitExceeded; }
      set { InternalReturnRowsWhenLimitExceeded = value; }
    }

    /// <summary>
    /// Gets the number of rows in returned for this range.
    /// </summary>
    public virtual int RowCount
    {
      get { return InternalRowCount; }
    }

    /// <summary>
    /// Gets and sets the maximum number of rows to return for this range (from data server).
    /// </summary>
    /// <remarks>
    /// A value of 0 indicates all rows available.
    /// </remarks>
    public virtual int RowLimit
    {
      get { return InternalRowLimit; }

      set { InternalRowLimit = value; }
    }

    #endregion

    #region StreamAsXml Methods

    internal override string ElementName
    {
      get 
      {
        // Serialized under the Table element; CtrlHierBinding replaces this with Tree.
        return StringLiterals.Table;
      }
    }

    #endregion

    #region Other Methods


    /// <summary>
    /// Gets the AttributeDef for the attribute with the specified ID.
    /// </summary>
    public virtual AttributeDef GetAttributeDef( string id )
    {
      return InternalAttributeDefs.GetAttributeDef(id);
    }

    /// <summary>
    /// Returns the value of an attribute in the current row.
    /// </summary>
    public virtual string GetAttributeValue( string id )
    {
      RangeRow row = InternalGetCurrentRangeRow( true );

      // Null comes back alike for no current row, an unknown id, or an attribute whose value is
      // null.
      if( row != null )
      {
        Attribute attribute = row.GetAttribute( id );
        if(attribute != null)
        {
          return attribute.Value;
        }
      }

      return null;
    }

    public virtual Boolean SetAttributeValue(string id, string value, Boolean onlyIfChanged)
    {
      // The onlyIfChanged flag is also passed to the row lookup, not just to the setter.
      RangeRow currentRow = InternalGetCurrentRangeRow(onlyIfChanged);

      if (currentRow == null)
      {
        // A missing row is logged and reported as false rather than thrown.
        oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose("no row available - failed to set attribute " + id);
        return false;
      }

      Attribute attribute = currentRow.GetAttribute(id);

      if (attribute == null)
      {
        oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose("attribute not found on row - failed to set attribute " + id);
        return false;
      }

      // The result is whatever Attribute.SetValue reports, so false can also come from the
      // attribute itself.
      return attribute.SetValue(value, onlyIfChanged);

    }

    public virtual bool SetCurrentRow( int iRow, bool onlyIfChanged )
    {
      return InternalSetCurrentRowByIndex( iRow, onlyIfChanged );
    }

    /// <summary>
    /// Sets the current row for this range.
    /// </summary>
    /// <param name="rowKey">
    /// The row key of the row to be set as current.
    /// </param>
    /// <param name="onlyIfChanged">
    /// If false then raises the current row changed event even if the new and existing current rows are the same.
    /// </param>
    /// <returns>
    /// True if the row exists and was selected.
    /// </returns>
    public virtual Boolean SetCurrentRowByRowKey( String rowKey, Boolean onlyIfChanged )
    {
      return InternalSetCurrentRowByRowKey( rowKey, onlyIfChanged );
    }

    #endregion
  }
}
