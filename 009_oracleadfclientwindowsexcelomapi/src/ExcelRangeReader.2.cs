using System;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// Provides a rectangular range reader which reads row by row
    /// and reads the sheet data in tranches of rows.
    /// </summary>
    public sealed class ExcelRangeReader : ExcelRangeIterator
    {
        // anticipate user going haywire with this moving toward finalization.
        // could be tuned appropriate to how large the amount of data is.
        private const int DefaultMaxRows = 200;

        private object[,]   m_readData;
        private int         m_subAreaRowOffset;

        public ExcelRangeReader( ExcelRange range, int maxRows ) : 
            base(range)
        {
          MaxRows = maxRows < 1 ? 1 : maxRows;
        }

        public ExcelRangeReader( ExcelRange range ) : this(
            range, DefaultMaxRows )
        {
        }

        public object GetColumnValue( int iColumn )
        {
          if( iColumn < 0 || iColumn >= CountColumns )
          {
            throw new ArgumentOutOfRangeException( "iColumn" );
          }

          // Single cell is a special case
          if (RangeType == ExcelRange.RangeType.SingleCell)
          {
            return RangeAreas[0].Range.Value2;
          }

          object[,] readData = CurrentRowColReadData;
          if (readData == null)
          {
              return null;
          }

          int lbCol = readData.GetLowerBound(1); 
          int lbRow = readData.GetLowerBound(0);
          int iOffsetCol = lbCol + iColumn;
          int iOffsetRow = lbRow + 
            (CurrentRowAreaRowOffset - m_subAreaRowOffset);

          return readData[iOffsetRow, iOffsetCol];
        }

        protected override void DisposeRowAreaData()
        {
          m_readData = null;
          m_subAreaRowOffset = 0;
          base.DisposeRowAreaData();
        }

        private int MaxRows
        {
          get;
          set;
        }

        private object[,] CurrentRowColReadData
        {
          get
          {
            // get the next read tranch when iterator jumps past the read buffer
            if( CurrentRowAreaRowOffset < m_subAreaRowOffset ||
              CurrentRowAreaRowOffset - m_subAreaRowOffset >= MaxRows )
            {
              m_readData = null; // purge potentially large buffer
              m_subAreaRowOffset = CurrentRowAreaRowOffset;
            }
            else if( m_readData != null )
            {
              return m_readData;
            }

            // get next tranche of rows from current area
            int rowCount = Math.Min( 
                CurrentRowArea.CountRows - m_subAreaRowOffset, 
                MaxRows );

            ReadRowColDataFromSheet(rowCount);
            // data always exists when client is accessing this property
            if (m_readData == null)
            {
              m_readData = new object[rowCount, CountColumns ];
            }            
            return m_readData;
          }
        }

        private ExcelRangeArea GetSubsetOfRowsFromRowColArea( int iColArea,
          int cRowAreaRows )
        {
          ExcelRangeArea colArea = GetRowColArea(CurrentRowAreaIndex, iColArea);
          
          int row = CurrentRowArea.SheetOriginRow + m_subAreaRowOffset;
          int column = colArea.SheetOriginColumn;
          int row1 = row + cRowAreaRows - 1;
          int column1 = colArea.SheetExtentColumn;

          return Worksheet.GetRange( row, column, row1, column1 ).Areas[0];
        }

        private void ReadRowColDataFromSheet( int cRowAreaRows )
        {
            int colOffset = 0;
            for (int iColArea = 0; iColArea < CountColumnAreas; iColArea++)
            {
                // when the whole row area is read retrieve
                // the current area rather than a copy.
                ExcelRangeArea columnArea;
                if (m_subAreaRowOffset == 0 && cRowAreaRows == CurrentRowArea.CountRows)
                {
                  columnArea = GetRowColArea(CurrentRowAreaIndex, iColArea);
                }
                else
                {
                  columnArea = GetSubsetOfRowsFromRowColArea( iColArea, cRowAreaRows );
                }
                
                object read = columnArea.Range.Value2;
                if (read != null)
                {
                  // a single column area with more than one cell
                  // can be used as the read buffer directly.
                  if (columnArea.CountCells > 1 && CountColumnAreas == 1)
                  {
                    m_readData = read as object[,];
                  }
                  else
                  {
                    CopySubArea( columnArea, read, colOffset );
                  }
                }
                
                // go to next 2d sub area
                colOffset += columnArea.CountColumns;
            }
        }

        // treats m_readData as byref: copies the sub area values into
        // the read buffer at the given column offset
        private void CopySubArea( ExcelRangeArea subArea, object value, int iColOffset )
        {
          if (m_readData == null)
          {
            m_readData = new object[subArea.CountRows, CountColumns];
          }

          int lbRow = m_readData.GetLowerBound(0);
          int lbCol = m_readData.GetLowerBound(1) + iColOffset;

          if (subArea.CountCells == 1)
          {
            m_readData[lbRow, lbCol] = value;
            return;
          }
          
          object[,] read = value as object[,];
          int lbSubAreaRow = read.GetLowerBound(0);
          int lbSubAreaCol = read.GetLowerBound(1);

          for (int iT = 0; iT < subArea.CountRows; iT++)
          {
            for (int iL = 0; iL < subArea.CountColumns; iL++)
            {
              m_readData[lbRow + iT, lbCol + iL] =
                read[ lbSubAreaRow + iT, lbSubAreaCol + iL ];
            }
          }
        }
    }
}
